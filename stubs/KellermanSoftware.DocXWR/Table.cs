// Stand-in for KellermanSoftware.DocXWR.Table, Row, Cell and Border, used by Word Reports (001). Called members only.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace KellermanSoftware.DocXWR
{
    /// <summary>
    /// Table, Row and Cell wrap Open XML table, row and cell elements and pass on the document and
    /// part they came from. Their Paragraphs, Rows and Cells lists are built fresh on each read, so
    /// an edit made through them changes the shared XML at once.
    /// </summary>
    public class Table
    {
        private readonly DocX _document;
        private readonly OpenXmlPart _part;

        internal Table(DocX document, OpenXmlPart part, W.Table xml)
        {
            _document = document;
            _part = part;
            Xml = xml;
        }

        internal W.Table Xml { get; private set; }

        /// <summary>The StartIndex of the table's first paragraph.</summary>
        public int Index
        {
            get { return Paragraphs.Count == 0 ? 0 : Paragraphs[0].StartIndex; }
        }

        public List<Paragraph> Paragraphs
        {
            get { return Xml.Descendants<W.Paragraph>().Select(p => new Paragraph(_document, _part, p, ContainerType.Body)).ToList(); }
        }

        public List<Row> Rows
        {
            get { return Xml.Elements<W.TableRow>().Select(r => new Row(_document, _part, r)).ToList(); }
        }

        /// <summary>Contents: the table and its cells take the width of what they hold.</summary>
        public AutoFit AutoFit
        {
            set
            {
                W.TableProperties properties = Xml.GetFirstChild<W.TableProperties>() ?? Xml.PrependChild(new W.TableProperties());
                properties.TableWidth = new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" };
                properties.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Autofit };
                foreach (W.TableCellWidth width in Xml.Descendants<W.TableCellWidth>())
                {
                    width.Type = W.TableWidthUnitValues.Auto;
                    width.Width = "0";
                }
            }
        }

        /// <summary>Appends a row of empty cells, one a grid column, sized like the first row's cells.</summary>
        public Row InsertRow()
        {
            List<W.TableCell> firstCells = Xml.Elements<W.TableRow>().First().Elements<W.TableCell>().ToList();
            int columns = Xml.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>().Count();
            W.TableRow row = new W.TableRow();
            for (int i = 0; i < columns; i++)
            {
                W.TableCellWidth width = i < firstCells.Count && firstCells[i].TableCellProperties != null ? firstCells[i].TableCellProperties.TableCellWidth : null;
                row.AppendChild(width == null ? NewCell("0", W.TableWidthUnitValues.Auto) : NewCell(width.Width, width.Type.Value));
            }
            Xml.AppendChild(row);
            return new Row(_document, _part, row);
        }

        internal static W.TableCell NewCell(string width, W.TableWidthUnitValues type)
        {
            return new W.TableCell(
                new W.TableCellProperties(new W.TableCellWidth { Width = width, Type = type }),
                new W.Paragraph());
        }
    }

    public class Row
    {
        private readonly DocX _document;
        private readonly OpenXmlPart _part;
        private readonly W.TableRow _xml;

        internal Row(DocX document, OpenXmlPart part, W.TableRow xml)
        {
            _document = document;
            _part = part;
            _xml = xml;
        }

        public List<Cell> Cells
        {
            get { return _xml.Elements<W.TableCell>().Select(c => new Cell(_document, _part, c)).ToList(); }
        }

        /// <summary>Merges the cells from startIndex to endIndex into the first; their paragraphs move into it.</summary>
        public void MergeCells(int startIndex, int endIndex)
        {
            List<W.TableCell> cells = _xml.Elements<W.TableCell>().ToList();
            W.TableCell first = cells[startIndex];
            int span = 0;
            int width = 0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                W.TableCellProperties properties = cells[i].TableCellProperties;
                span += properties != null && properties.GridSpan != null ? properties.GridSpan.Val.Value : 1;
                int cellWidth;
                if (properties != null && properties.TableCellWidth != null && int.TryParse(properties.TableCellWidth.Width, out cellWidth)) width += cellWidth;
                if (i == startIndex) continue;

                foreach (OpenXmlElement element in cells[i].ChildElements.Where(e => !(e is W.TableCellProperties)).ToList())
                {
                    element.Remove();
                    first.AppendChild(element);
                }
                cells[i].Remove();
            }

            W.TableCellProperties firstProperties = first.TableCellProperties ?? first.PrependChild(new W.TableCellProperties());
            firstProperties.GridSpan = new W.GridSpan { Val = span };
            if (firstProperties.TableCellWidth != null && firstProperties.TableCellWidth.Type != null && firstProperties.TableCellWidth.Type.Value == W.TableWidthUnitValues.Dxa)
            {
                firstProperties.TableCellWidth.Width = width.ToString();
            }
        }
    }

    public class Cell
    {
        private readonly DocX _document;
        private readonly OpenXmlPart _part;
        private readonly W.TableCell _xml;

        internal Cell(DocX document, OpenXmlPart part, W.TableCell xml)
        {
            _document = document;
            _part = part;
            _xml = xml;
        }

        public List<Paragraph> Paragraphs
        {
            get { return _xml.Elements<W.Paragraph>().Select(p => new Paragraph(_document, _part, p, ContainerType.Cell)).ToList(); }
        }

        public System.Drawing.Color FillColor
        {
            set { Properties.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = Paragraph.Hex(value) }; }
        }

        public void SetBorder(TableCellBorderType borderType, Border border)
        {
            W.TableCellBorders borders = Properties.TableCellBorders ?? (Properties.TableCellBorders = new W.TableCellBorders());
            switch (borderType)
            {
                case TableCellBorderType.Top: borders.TopBorder = border.Fill(new W.TopBorder()); break;
                case TableCellBorderType.Bottom: borders.BottomBorder = border.Fill(new W.BottomBorder()); break;
                case TableCellBorderType.Left: borders.LeftBorder = border.Fill(new W.LeftBorder()); break;
                case TableCellBorderType.Right: borders.RightBorder = border.Fill(new W.RightBorder()); break;
            }
        }

        private W.TableCellProperties Properties
        {
            get { return _xml.TableCellProperties ?? _xml.PrependChild(new W.TableCellProperties()); }
        }
    }

    public class Border
    {
        private readonly int _space;
        private readonly System.Drawing.Color _color;

        public Border(BorderStyle style, BorderSize size, int space, System.Drawing.Color color)
        {
            _space = space;
            _color = color;
        }

        /// <summary>Sets the line on a border element: Tcbs_single is a single line, size one 2 eighths of a point.</summary>
        internal T Fill<T>(T element) where T : W.BorderType
        {
            element.Val = W.BorderValues.Single;
            element.Size = 2;
            element.Space = (uint)_space;
            element.Color = Paragraph.Hex(_color);
            return element;
        }
    }
}
