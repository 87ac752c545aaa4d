// Stand-in for KellermanSoftware.DocXWR.DocX (a loaded .docx document), used by Word Reports (001).
// Called members only; the package and its XML are handled by DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace KellermanSoftware.DocXWR
{
    /// <summary>
    /// A .docx document held in memory. Load copies the source, SaveAs writes the current state.
    /// </summary>
    public class DocX : IDisposable
    {
        private readonly MemoryStream _package;
        private WordprocessingDocument _document;
        private uint _nextDrawingId;

        private DocX(MemoryStream package)
        {
            _package = package;
            _document = WordprocessingDocument.Open(_package, true);
        }

        public static DocX Load(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new DocX(copy);
        }

        internal MainDocumentPart MainPart
        {
            get { return _document.MainDocumentPart; }
        }

        private W.Body Body
        {
            get { return MainPart.Document.Body; }
        }

        /// <summary>Every paragraph of the body in document order, those in table cells included.</summary>
        public List<Paragraph> Paragraphs
        {
            get { return Body.Descendants<W.Paragraph>().Select(p => new Paragraph(this, MainPart, p, ContainerType.Body)).ToList(); }
        }

        /// <summary>Every table of the body in document order.</summary>
        public List<Table> Tables
        {
            get { return Body.Descendants<W.Table>().Select(t => new Table(this, MainPart, t)).ToList(); }
        }

        public HeaderFooters Headers
        {
            get { return HeadersOrFooters<W.HeaderReference>(part => ((HeaderPart)part).Header, ContainerType.Header); }
        }

        public HeaderFooters Footers
        {
            get { return HeadersOrFooters<W.FooterReference>(part => ((FooterPart)part).Footer, ContainerType.Footer); }
        }

        /// <summary>The headers or footers that the last section refers to, by type (a reference without one is the default, odd).</summary>
        private HeaderFooters HeadersOrFooters<T>(Func<OpenXmlPart, OpenXmlElement> root, ContainerType container) where T : W.HeaderFooterReferenceType
        {
            W.SectionProperties section = LastSection;
            Func<W.HeaderFooterValues, HeaderFooter> find = type =>
            {
                T reference = section == null ? null : section.Elements<T>().FirstOrDefault(r => (r.Type == null ? W.HeaderFooterValues.Default : r.Type.Value) == type);
                if (reference == null) return null;
                OpenXmlPart part = MainPart.GetPartById(reference.Id);
                return new HeaderFooter(this, part, root(part), container);
            };
            return new HeaderFooters(find(W.HeaderFooterValues.First), find(W.HeaderFooterValues.Default), find(W.HeaderFooterValues.Even));
        }

        #region Page geometry (pixels at 96 dpi: twips / 15; Letter with 1 inch margins when the document sets none)

        private W.SectionProperties LastSection
        {
            get { return Body.Elements<W.SectionProperties>().LastOrDefault(); }
        }

        public float PageWidth
        {
            get
            {
                W.PageSize size = LastSection == null ? null : LastSection.GetFirstChild<W.PageSize>();
                return (size != null && size.Width != null ? size.Width.Value : 12240) / 15f;
            }
        }

        public float PageHeight
        {
            get
            {
                W.PageSize size = LastSection == null ? null : LastSection.GetFirstChild<W.PageSize>();
                return (size != null && size.Height != null ? size.Height.Value : 15840) / 15f;
            }
        }

        private W.PageMargin Margins
        {
            get { return LastSection == null ? null : LastSection.GetFirstChild<W.PageMargin>(); }
        }

        public float MarginLeft
        {
            get { return (Margins != null && Margins.Left != null ? Margins.Left.Value : 1440) / 15f; }
        }

        public float MarginRight
        {
            get { return (Margins != null && Margins.Right != null ? Margins.Right.Value : 1440) / 15f; }
        }

        public float MarginTop
        {
            get { return (Margins != null && Margins.Top != null ? Margins.Top.Value : 1440) / 15f; }
        }

        public float MarginBottom
        {
            get { return (Margins != null && Margins.Bottom != null ? Margins.Bottom.Value : 1440) / 15f; }
        }

        #endregion

        /// <summary>
        /// Ends the current section with a paragraph holding a copy of the last section's properties, so the
        /// content appended after it starts a new section on a new page.
        /// </summary>
        public void InsertSectionPageBreak()
        {
            W.SectionProperties last = LastSection;
            W.SectionProperties ended = last == null ? new W.SectionProperties() : (W.SectionProperties)last.CloneNode(true);
            if (last != null)
            {
                // A section without w:type starts on a new page.
                foreach (W.SectionType type in last.Elements<W.SectionType>().ToList()) type.Remove();
            }
            AppendToBody(new W.Paragraph(new W.ParagraphProperties(ended)));
        }

        /// <summary>Appends a copy of the paragraph at the end of the body.</summary>
        public Paragraph InsertParagraph(Paragraph paragraph)
        {
            W.Paragraph copy = (W.Paragraph)paragraph.Xml.CloneNode(true);
            AppendToBody(copy);
            return new Paragraph(this, MainPart, copy, ContainerType.Body);
        }

        /// <summary>Appends the table (a copy when it already stands in a document) at the end of the body.</summary>
        public Table InsertTable(Table table)
        {
            W.Table xml = table.Xml.Parent == null ? table.Xml : (W.Table)table.Xml.CloneNode(true);
            AppendToBody(xml);
            return new Table(this, MainPart, xml);
        }

        /// <summary>
        /// Splits the paragraph at the document character index and puts the table between the two halves.
        /// </summary>
        public Table InsertTable(Paragraph paragraph, int index, Table table)
        {
            W.Table xml = table.Xml.Parent == null ? table.Xml : (W.Table)table.Xml.CloneNode(true);
            W.Paragraph rest = paragraph.SplitOff(index - paragraph.StartIndex);
            paragraph.Xml.InsertAfterSelf(xml);
            xml.InsertAfterSelf(rest);
            return new Table(this, paragraph.Part, xml);
        }

        /// <summary>A new table of empty cells, not yet in the document, its columns sharing the text width.</summary>
        public Table AddTable(int rowCount, int columnCount)
        {
            int width = (int)((PageWidth - MarginLeft - MarginRight) * 15) / columnCount;
            W.Table xml = new W.Table(
                new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }),
                new W.TableGrid(Enumerable.Range(0, columnCount).Select(c => new W.GridColumn { Width = width.ToString() })));
            for (int r = 0; r < rowCount; r++)
            {
                xml.AppendChild(new W.TableRow(Enumerable.Range(0, columnCount).Select(c => Table.NewCell(width.ToString(), W.TableWidthUnitValues.Dxa))));
            }
            return new Table(this, MainPart, xml);
        }

        public Image AddImage(Stream stream)
        {
            return new Image(stream);
        }

        /// <summary>Sets a core property by its element name (creator, title, subject, lastModifiedBy, created).</summary>
        public void AddCoreProperty(string name, string value)
        {
            var properties = _document.PackageProperties;
            switch (name)
            {
                case "creator": properties.Creator = value; break;
                case "title": properties.Title = value; break;
                case "subject": properties.Subject = value; break;
                case "lastModifiedBy": properties.LastModifiedBy = value; break;
                case "created": properties.Created = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal); break;
                default: throw new ArgumentException("Unknown core property " + name, "name");
            }
        }

        public void SaveAs(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                SaveAs(stream);
            }
        }

        /// <summary>Writes the document as it stands; it stays open for more changes.</summary>
        public void SaveAs(Stream stream)
        {
            _document.Dispose();
            _package.WriteTo(stream);
            _document = WordprocessingDocument.Open(_package, true);
        }

        public void Dispose()
        {
            _document.Dispose();
        }

        internal uint NextDrawingId()
        {
            if (_nextDrawingId == 0)
            {
                IEnumerable<OpenXmlPart> parts = new OpenXmlPart[] { MainPart }.Concat(MainPart.HeaderParts).Concat(MainPart.FooterParts);
                _nextDrawingId = parts.SelectMany(p => p.RootElement.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>())
                    .Select(d => d.Id == null ? 0u : d.Id.Value).DefaultIfEmpty(0u).Max() + 1;
            }
            return _nextDrawingId++;
        }

        private void AppendToBody(OpenXmlElement element)
        {
            W.SectionProperties last = LastSection;
            if (last != null)
            {
                last.InsertBeforeSelf(element);
            }
            else
            {
                Body.AppendChild(element);
            }
        }
    }

    /// <summary>The first, odd (default) and even headers or footers of the last section; null where none.</summary>
    public class HeaderFooters
    {
        public readonly HeaderFooter first;
        public readonly HeaderFooter odd;
        public readonly HeaderFooter even;

        internal HeaderFooters(HeaderFooter first, HeaderFooter odd, HeaderFooter even)
        {
            this.first = first;
            this.odd = odd;
            this.even = even;
        }
    }

    /// <summary>A header or footer part.</summary>
    public class HeaderFooter
    {
        private readonly DocX _document;
        private readonly OpenXmlPart _part;
        private readonly OpenXmlElement _root;
        private readonly ContainerType _container;

        internal HeaderFooter(DocX document, OpenXmlPart part, OpenXmlElement root, ContainerType container)
        {
            _document = document;
            _part = part;
            _root = root;
            _container = container;
        }

        public List<Paragraph> Paragraphs
        {
            get { return _root.Descendants<W.Paragraph>().Select(p => new Paragraph(_document, _part, p, _container)).ToList(); }
        }
    }
}
