// Stand-in for KellermanSoftware.DocXWR.Paragraph, used by Word Reports (001). Called members only.
// A paragraph's text is the text of its runs; character indexes count that text.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace KellermanSoftware.DocXWR
{
    public class Paragraph
    {
        private readonly ContainerType _container;

        internal Paragraph(DocX document, OpenXmlPart part, W.Paragraph xml, ContainerType container)
        {
            Document = document;
            Part = part;
            Xml = xml;
            _container = container;
        }

        internal W.Paragraph Xml { get; private set; }

        /// <summary>The part (document, header or footer) that the paragraph's pictures are stored in.</summary>
        internal OpenXmlPart Part { get; private set; }

        public DocX Document { get; private set; }

        public ContainerType ParentContainer
        {
            get { return Xml.Ancestors<W.TableCell>().Any() ? ContainerType.Cell : _container; }
        }

        /// <summary>
        /// Index of the paragraph's first character in its body, header or footer: the text lengths of the
        /// paragraphs before it, each counted with one separator. A table's Index is that of its first paragraph.
        /// </summary>
        public int StartIndex
        {
            get
            {
                OpenXmlElement root = Xml.Ancestors().LastOrDefault() ?? Xml;
                int index = 0;
                foreach (W.Paragraph paragraph in root.Descendants<W.Paragraph>())
                {
                    if (paragraph == Xml) break;
                    index += TextOf(paragraph).Length + 1;
                }
                return index;
            }
        }

        public string Text
        {
            get { return TextOf(Xml); }
        }

        public Alignment Alignment
        {
            get
            {
                W.Justification justification = Xml.ParagraphProperties == null ? null : Xml.ParagraphProperties.Justification;
                if (justification != null && justification.Val != null)
                {
                    if (justification.Val.Value == W.JustificationValues.Center) return Alignment.center;
                    if (justification.Val.Value == W.JustificationValues.Right) return Alignment.right;
                }
                return Alignment.left;
            }
            set
            {
                W.ParagraphProperties properties = Xml.ParagraphProperties ?? Xml.PrependChild(new W.ParagraphProperties());
                W.JustificationValues val = value == Alignment.center ? W.JustificationValues.Center : value == Alignment.right ? W.JustificationValues.Right : W.JustificationValues.Left;
                properties.Justification = new W.Justification { Val = val };
            }
        }

        /// <summary>Start indexes of every (non-overlapping) occurrence of the text.</summary>
        public List<int> FindAll(string text)
        {
            List<int> indexes = new List<int>();
            string all = Text;
            int index = string.IsNullOrEmpty(text) ? -1 : all.IndexOf(text, StringComparison.Ordinal);
            while (index >= 0)
            {
                indexes.Add(index);
                index = all.IndexOf(text, index + text.Length, StringComparison.Ordinal);
            }
            return indexes;
        }

        /// <summary>Replaces every occurrence, also where it runs across several runs; the new text takes the formatting of the first character replaced.</summary>
        public void ReplaceText(string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(oldValue)) return;
            newValue = newValue ?? string.Empty;
            int index = Text.IndexOf(oldValue, StringComparison.Ordinal);
            while (index >= 0)
            {
                InsertAt(index, newValue);
                RemoveText(index + newValue.Length, oldValue.Length);
                index = Text.IndexOf(oldValue, index + newValue.Length, StringComparison.Ordinal);
            }
        }

        public void RemoveText(int index, int count)
        {
            int position = 0;
            foreach (W.Text text in Texts(Xml))
            {
                string value = text.Text;
                int from = Math.Max(index, position) - position;
                int to = Math.Min(index + count, position + value.Length) - position;
                if (from < to)
                {
                    SetText(text, value.Remove(from, to - from));
                }
                position += value.Length;
            }
        }

        /// <summary>Appends the text at the end of the paragraph.</summary>
        public Paragraph InsertText(string value)
        {
            W.Text last = Texts(Xml).LastOrDefault();
            if (last != null)
            {
                SetText(last, last.Text + value);
            }
            else
            {
                Xml.AppendChild(new W.Run(new W.Text(value) { Space = SpaceProcessingModeValues.Preserve }));
            }
            return this;
        }

        /// <summary>Puts the picture at the character index.</summary>
        public Paragraph InsertPicture(Picture picture, int index)
        {
            W.Run run = new W.Run(picture.CreateDrawing(this));
            W.Run at = SplitAt(index);
            if (at != null)
            {
                at.InsertBeforeSelf(run);
            }
            else
            {
                Xml.AppendChild(run);
            }
            return this;
        }

        public Paragraph Color(System.Drawing.Color color)
        {
            foreach (W.Run run in Runs())
            {
                RunProperties(run).Color = new W.Color { Val = Hex(color) };
            }
            return this;
        }

        public Paragraph Bold()
        {
            foreach (W.Run run in Runs())
            {
                RunProperties(run).Bold = new W.Bold();
            }
            return this;
        }

        public void Remove()
        {
            Xml.Remove();
        }

        internal static string Hex(System.Drawing.Color color)
        {
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Moves the content from the character index on into a new paragraph with the same properties, which
        /// is returned (not yet in the document).
        /// </summary>
        internal W.Paragraph SplitOff(int index)
        {
            W.Paragraph rest = new W.Paragraph();
            if (Xml.ParagraphProperties != null)
            {
                W.ParagraphProperties properties = (W.ParagraphProperties)Xml.ParagraphProperties.CloneNode(true);
                properties.SectionProperties = null;
                rest.AppendChild(properties);
            }

            W.Run at = SplitAt(index);
            if (at != null)
            {
                OpenXmlElement child = at;
                while (child.Parent != Xml) child = child.Parent;
                List<OpenXmlElement> moved = new List<OpenXmlElement> { child };
                moved.AddRange(child.ElementsAfter());
                foreach (OpenXmlElement element in moved)
                {
                    element.Remove();
                    rest.AppendChild(element);
                }
            }
            return rest;
        }

        /// <summary>
        /// Splits the run holding the character at the index so that a run starts there, and returns that run;
        /// null when the index is at (or past) the end of the text.
        /// </summary>
        private W.Run SplitAt(int index)
        {
            int position = 0;
            foreach (W.Text text in Texts(Xml))
            {
                int length = text.Text.Length;
                if (index >= position && index < position + length)
                {
                    W.Run run = (W.Run)text.Parent;
                    List<OpenXmlElement> children = run.ChildElements.ToList();
                    int childIndex = children.IndexOf(text);
                    W.Run second = (W.Run)run.CloneNode(true);
                    List<OpenXmlElement> secondChildren = second.ChildElements.ToList();

                    for (int i = childIndex + 1; i < children.Count; i++) children[i].Remove();
                    SetText(text, text.Text.Substring(0, index - position));

                    for (int i = 0; i < childIndex; i++)
                    {
                        if (!(secondChildren[i] is W.RunProperties)) secondChildren[i].Remove();
                    }
                    W.Text secondText = (W.Text)secondChildren[childIndex];
                    SetText(secondText, secondText.Text.Substring(index - position));

                    run.InsertAfterSelf(second);
                    return second;
                }
                position += length;
            }
            return null;
        }

        private IEnumerable<W.Run> Runs()
        {
            return Xml.Descendants<W.Run>().Where(r => r.Ancestors<W.Paragraph>().First() == Xml).ToList();
        }

        private static W.RunProperties RunProperties(W.Run run)
        {
            return run.RunProperties ?? run.PrependChild(new W.RunProperties());
        }

        private void InsertAt(int index, string value)
        {
            int position = 0;
            foreach (W.Text text in Texts(Xml))
            {
                if (index >= position && index < position + text.Text.Length)
                {
                    SetText(text, text.Text.Insert(index - position, value));
                    return;
                }
                position += text.Text.Length;
            }
        }

        private static void SetText(W.Text text, string value)
        {
            text.Text = value;
            text.Space = SpaceProcessingModeValues.Preserve;
        }

        /// <summary>The text elements of the paragraph's own runs (not of paragraphs nested in it, such as text boxes).</summary>
        private static List<W.Text> Texts(W.Paragraph paragraph)
        {
            return paragraph.Descendants<W.Text>().Where(t => t.Parent is W.Run && t.Ancestors<W.Paragraph>().First() == paragraph).ToList();
        }

        private static string TextOf(W.Paragraph paragraph)
        {
            return string.Concat(Texts(paragraph).Select(t => t.Text));
        }
    }
}
