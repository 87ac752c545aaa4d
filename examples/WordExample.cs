/*
 * Builds a small Word template with the Open XML SDK, has WordReportsGenerator fill its
 * placeholders, then reads the filled document back and prints its text to the console. Run calls
 * WriteTemplate first because the generator reads the template file. It then passes the template
 * path, the output path and a dictionary whose keys are the placeholder strings written into the
 * template: %Title% in the header, %Date% and %Orders% in body paragraphs. The read-back prints
 * header text first, then each body paragraph as a line and each table row as pipe-separated
 * cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using KellermanSoftware.WordReports;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Examples
{
    /// <summary>
    /// word [file]: generates a .docx template, fills it (a temp file by default) and prints the resulting document text.
    /// </summary>
    internal static class WordExample
    {
        public class Order
        {
            public string CustomerName { get; set; }
            public decimal Amount { get; set; }
            public DateTime OrderDate { get; set; }
        }

        public static void Run(string[] args)
        {
            string template = Path.Combine(Path.GetTempPath(), "orders-template.docx");
            // The first argument, if given, is the output path; otherwise the output is
            // orders.docx in the temp folder.
            string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "orders.docx");
            WriteTemplate(template);

            new WordReportsGenerator().GenerateWordReport(template, path, new Dictionary<string, ReplacementItem>
            {
                { "%Title%", new ReplacementItem { Value = "Orders of May" } },
                { "%Date%", new ReplacementItem { Value = new DateTime(2020, 5, 31), CustomFormatString = "yyyy-MM-dd" } },
                { "%Orders%", new ReplacementItem { Value = new List<Order>
                    {
                        new Order { CustomerName = "Ann", Amount = 12.5m, OrderDate = new DateTime(2020, 5, 1) },
                        new Order { CustomerName = "Bo", Amount = 7m, OrderDate = new DateTime(2020, 5, 2) },
                    } } },
            });
            Console.WriteLine("Wrote " + path);

            // The document is opened with isEditable false, so the read-back cannot change the
            // generated file.
            using (WordprocessingDocument document = WordprocessingDocument.Open(path, false))
            {
                foreach (HeaderPart header in document.MainDocumentPart.HeaderParts)
                    Console.WriteLine("Header: " + header.Header.InnerText);
                foreach (OpenXmlElement element in document.MainDocumentPart.Document.Body.ChildElements)
                {
                    // Only paragraphs and tables are printed; the trailing SectionProperties and
                    // any other body element are skipped.
                    if (element is W.Paragraph)
                        Console.WriteLine(element.InnerText);
                    else if (element is W.Table)
                        foreach (W.TableRow row in element.Elements<W.TableRow>())
                            Console.WriteLine("| " + string.Join(" | ", row.Elements<W.TableCell>().Select(c => c.InnerText)) + " |");
                }
            }
        }

        private static void WriteTemplate(string template)
        {
            // Disposing the document at the end of the using block saves the parts to the template
            // file.
            using (WordprocessingDocument document = WordprocessingDocument.Create(template, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = document.AddMainDocumentPart();
                HeaderPart header = main.AddNewPart<HeaderPart>();
                header.Header = new W.Header(new W.Paragraph(new W.Run(new W.Text("%Title%"))));
                // SectionProperties goes last in the body, as WordprocessingML expects. Its
                // HeaderReference names the header part by relationship id, and that link is what
                // makes the header appear on the pages; without it, %Title% would sit in a part no
                // section uses.
                main.Document = new W.Document(new W.Body(
                    new W.Paragraph(new W.Run(new W.Text("Orders until %Date%:"))),
                    new W.Paragraph(new W.Run(new W.Text("%Orders%"))),
                    new W.Paragraph(new W.Run(new W.Text("End of report"))),
                    new W.SectionProperties(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(header) })));
            }
        }
    }
}
