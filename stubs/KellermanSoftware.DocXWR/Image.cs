// Stand-in for KellermanSoftware.DocXWR.Image and Picture, used by Word Reports (001). Called members only.
// The picture is written as a DrawingML w:drawing, inline or anchored with the chosen wrapping.
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace KellermanSoftware.DocXWR
{
    /// <summary>Image data added to a document; stored in each part (body, header, footer) that shows it.</summary>
    public class Image
    {
        private readonly byte[] _data;
        private readonly Dictionary<OpenXmlPart, string> _relationshipIds = new Dictionary<OpenXmlPart, string>();

        internal Image(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            _data = copy.ToArray();

            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(_data)))
            {
                Width = image.Width;
                Height = image.Height;
                if (image.RawFormat.Equals(ImageFormat.Png)) PartType = ImagePartType.Png;
                else if (image.RawFormat.Equals(ImageFormat.Gif)) PartType = ImagePartType.Gif;
                else if (image.RawFormat.Equals(ImageFormat.Bmp)) PartType = ImagePartType.Bmp;
                else PartType = ImagePartType.Jpeg;
            }
        }

        internal int Width { get; private set; }
        internal int Height { get; private set; }
        private ImagePartType PartType { get; set; }

        public Picture CreatePicture(TextWrapping wrapping)
        {
            return new Picture(this, wrapping);
        }

        internal string RelationshipId(OpenXmlPart part)
        {
            string id;
            if (!_relationshipIds.TryGetValue(part, out id))
            {
                ImagePart imagePart;
                if (part is HeaderPart) imagePart = ((HeaderPart)part).AddImagePart(PartType);
                else if (part is FooterPart) imagePart = ((FooterPart)part).AddImagePart(PartType);
                else imagePart = ((MainDocumentPart)part).AddImagePart(PartType);
                using (MemoryStream stream = new MemoryStream(_data))
                {
                    imagePart.FeedData(stream);
                }
                id = part.GetIdOfPart(imagePart);
                _relationshipIds.Add(part, id);
            }
            return id;
        }
    }

    /// <summary>An image with its wrapping, ready to be put in paragraphs; its size is the image's, at 96 dpi.</summary>
    public class Picture
    {
        private const long EmuPerPixel = 9525;
        private readonly Image _image;
        private readonly TextWrapping _wrapping;

        internal Picture(Image image, TextWrapping wrapping)
        {
            _image = image;
            _wrapping = wrapping;
        }

        internal W.Drawing CreateDrawing(Paragraph paragraph)
        {
            string relationshipId = _image.RelationshipId(paragraph.Part);
            uint id = paragraph.Document.NextDrawingId();
            long cx = _image.Width * EmuPerPixel;
            long cy = _image.Height * EmuPerPixel;

            string extent = "<wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/>";
            string graphic =
                "<wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\"/>" +
                "<wp:cNvGraphicFramePr><a:graphicFrameLocks noChangeAspect=\"1\"/></wp:cNvGraphicFramePr>" +
                "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>" +
                "<pic:nvPicPr><pic:cNvPr id=\"0\" name=\"Picture " + id + "\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                "<pic:blipFill><a:blip r:embed=\"" + relationshipId + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
                "</pic:pic></a:graphicData></a:graphic>";

            string shape;
            if (_wrapping == TextWrapping.InLineWithText)
            {
                shape = "<wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">" + extent + graphic + "</wp:inline>";
            }
            else
            {
                const string polygon = "<wp:wrapPolygon edited=\"0\"><wp:start x=\"0\" y=\"0\"/><wp:lineTo x=\"0\" y=\"21600\"/><wp:lineTo x=\"21600\" y=\"21600\"/><wp:lineTo x=\"21600\" y=\"0\"/><wp:lineTo x=\"0\" y=\"0\"/></wp:wrapPolygon>";
                string wrap;
                switch (_wrapping)
                {
                    case TextWrapping.Square: wrap = "<wp:wrapSquare wrapText=\"bothSides\"/>"; break;
                    case TextWrapping.Tight: wrap = "<wp:wrapTight wrapText=\"bothSides\">" + polygon + "</wp:wrapTight>"; break;
                    case TextWrapping.Through: wrap = "<wp:wrapThrough wrapText=\"bothSides\">" + polygon + "</wp:wrapThrough>"; break;
                    case TextWrapping.TopAndBottom: wrap = "<wp:wrapTopAndBottom/>"; break;
                    default: wrap = "<wp:wrapNone/>"; break;
                }
                shape = "<wp:anchor distT=\"0\" distB=\"0\" distL=\"114300\" distR=\"114300\" simplePos=\"0\" relativeHeight=\"" + id + "\" behindDoc=\"" + (_wrapping == TextWrapping.BehindText ? "1" : "0") + "\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">" +
                        "<wp:simplePos x=\"0\" y=\"0\"/>" +
                        "<wp:positionH relativeFrom=\"column\"><wp:posOffset>0</wp:posOffset></wp:positionH>" +
                        "<wp:positionV relativeFrom=\"paragraph\"><wp:posOffset>0</wp:posOffset></wp:positionV>" +
                        extent + wrap + graphic + "</wp:anchor>";
            }

            return new W.Drawing(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"" +
                " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"" +
                " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"" +
                " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"" +
                " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                shape + "</w:drawing>");
        }
    }
}
