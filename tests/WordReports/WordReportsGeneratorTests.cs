using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using KellermanSoftware.WordReports;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Wp = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Tests.WordReports
{
    public class WordReportsGeneratorTests
    {
        public enum OrderState { NotShipped, InTransit }

        public class Order
        {
            public string CustomerName { get; set; }
            public int Quantity { get; set; }
            public bool Paid { get; set; }
            public OrderState State { get; set; }
            public DateTime Shipped { get; set; }
        }

        /// <summary>A paragraph with one run per string, so a placeholder can run across runs.</summary>
        internal static W.Paragraph P(params string[] runs)
        {
            return new W.Paragraph(runs.Select(r => new W.Run(new W.Text(r) { Space = SpaceProcessingModeValues.Preserve })));
        }

        internal static W.Table T(params string[] cells)
        {
            return new W.Table(new W.TableGrid(cells.Select(c => new W.GridColumn { Width = "2000" })),
                new W.TableRow(cells.Select(c => new W.TableCell(P(c)))));
        }

        /// <summary>A Letter-sized .docx (1 inch margins) with the body content and an optional header and footer.</summary>
        internal static MemoryStream Template(string header, string footer, params OpenXmlElement[] content)
        {
            MemoryStream stream = new MemoryStream();
            using (WordprocessingDocument document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = document.AddMainDocumentPart();
                W.SectionProperties section = new W.SectionProperties();
                if (header != null)
                {
                    HeaderPart part = main.AddNewPart<HeaderPart>();
                    part.Header = new W.Header(P(header));
                    section.AppendChild(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
                }
                if (footer != null)
                {
                    FooterPart part = main.AddNewPart<FooterPart>();
                    part.Footer = new W.Footer(P(footer));
                    section.AppendChild(new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
                }
                section.AppendChild(new W.PageSize { Width = 12240, Height = 15840 });
                section.AppendChild(new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1440, Right = 1440, Header = 720, Footer = 720, Gutter = 0 });
                main.Document = new W.Document(new W.Body(content.Concat(new OpenXmlElement[] { section })));
            }
            stream.Position = 0;
            return stream;
        }

        internal static WordprocessingDocument Open(MemoryStream output)
        {
            return WordprocessingDocument.Open(new MemoryStream(output.ToArray()), false);
        }

        internal static List<string> BodyTexts(WordprocessingDocument document)
        {
            return document.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => p.InnerText).ToList();
        }

        private static List<List<string>> Cells(W.Table table)
        {
            return table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToList()).ToList();
        }

        [Fact]
        public void Placeholders_AreReplacedInBodyHeaderAndFooter_ByLocation()
        {
            string source = Path.GetTempFileName();
            string target = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(source, Template("Report %Title%", "Page %Title% for %Name%",
                    P("Dear %Na", "me%, your %Name% account"), P("No placeholder")).ToArray());

                new WordReportsGenerator().GenerateWordReport(source, target, new Dictionary<string, ReplacementItem>
                {
                    { "%Name%", new ReplacementItem { Value = "Ann" } },
                    { "%Title%", new ReplacementItem { Value = "Sales", Location = Location.Header } },
                });

                using (WordprocessingDocument document = WordprocessingDocument.Open(target, false))
                {
                    Assert.Equal(new[] { "Dear Ann, your Ann account", "No placeholder" }, BodyTexts(document));
                    Assert.Equal("Report Sales", document.MainDocumentPart.HeaderParts.Single().Header.InnerText);
                    Assert.Equal("Page %Title% for Ann", document.MainDocumentPart.FooterParts.Single().Footer.InnerText);
                }
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        [Fact]
        public void Records_RepeatTheTemplate_WithPageBreaksAndCopiedTables()
        {
            var generator = new WordReportsGenerator();
            generator.Config.InsertPageBreaks = true;
            MemoryStream output = new MemoryStream();

            generator.GenerateWordReport(Template("Header %Name%", null, P("Name: %Name%"), T("%Qty%", "units")), output,
                new List<Dictionary<string, ReplacementItem>>
                {
                    new Dictionary<string, ReplacementItem> { { "%Name%", new ReplacementItem { Value = "Ann" } }, { "%Qty%", new ReplacementItem { Value = 3 } } },
                    new Dictionary<string, ReplacementItem> { { "%Name%", new ReplacementItem { Value = "Bo" } }, { "%Qty%", new ReplacementItem { Value = 5 } } },
                });

            using (WordprocessingDocument document = Open(output))
            {
                W.Body body = document.MainDocumentPart.Document.Body;
                Assert.Equal(new[] { "Name: Ann", "3units", "", "Name: Bo", "5units" }, body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e.InnerText));
                // One section break, in the paragraph between the two records.
                Assert.Single(body.Elements<W.Paragraph>(), p => p.ParagraphProperties?.SectionProperties != null);
                Assert.Equal("Header Ann", document.MainDocumentPart.HeaderParts.Single().Header.InnerText);
            }
        }

        [Fact]
        public void Records_WithTableValues_KeepEachRecordsRange()
        {
            // Each record's list table adds paragraphs; the later record's placeholders must still be found.
            MemoryStream output = new MemoryStream();
            new WordReportsGenerator().GenerateWordReport(Template(null, null, P("Customer %Name%"), P("%Orders%"), P("End %Name%")), output,
                new List<Dictionary<string, ReplacementItem>>
                {
                    new Dictionary<string, ReplacementItem> { { "%Name%", new ReplacementItem { Value = "Ann" } }, { "%Orders%", new ReplacementItem { Value = new List<Order> { new Order { CustomerName = "Ann", Quantity = 1 } } } } },
                    new Dictionary<string, ReplacementItem> { { "%Name%", new ReplacementItem { Value = "Bo" } }, { "%Orders%", new ReplacementItem { Value = new List<Order> { new Order { CustomerName = "Bo", Quantity = 2 }, new Order { CustomerName = "Bo", Quantity = 4 } } } } },
                });

            using (WordprocessingDocument document = Open(output))
            {
                W.Body body = document.MainDocumentPart.Document.Body;
                List<string> top = body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e is W.Table ? "table" : e.InnerText).ToList();
                Assert.Equal(new[] { "Customer Ann", "table", "", "End Ann", "Customer Bo", "table", "", "End Bo" }, top);
                List<W.Table> tables = body.Elements<W.Table>().ToList();
                Assert.Equal(2, tables[0].Elements<W.TableRow>().Count());
                Assert.Equal(3, tables[1].Elements<W.TableRow>().Count());
                Assert.Equal("Bo", Cells(tables[1])[2][0]);
            }
        }

        [Fact]
        public void DataTable_BecomesTable_WithColumnDefinitionsAndBoldTotal()
        {
            DataTable data = new DataTable("Sales");
            data.Columns.Add("Region", typeof(string));
            data.Columns.Add("Amount", typeof(double));
            data.Columns.Add("Hidden", typeof(string));
            data.Rows.Add("North", 1.25, "x");
            data.Rows.Add("South", DBNull.Value, "y");
            data.Rows.Add("East", 2.5, "z");

            MemoryStream output = new MemoryStream();
            var generator = new WordReportsGenerator();
            generator.Config.NullText = "n/a";
            generator.GenerateWordReport(Template(null, null, P("Before %Sales% after")), output, new Dictionary<string, ReplacementItem>
            {
                {
                    "%Sales%", new ReplacementItem
                    {
                        Value = data,
                        ColumnDefinitions = new List<ColumnDefinition>
                        {
                            new ColumnDefinition("Amount") { HeaderText = "Total amount", CustomFormatString = "0.0", AddTotalAtTheEnd = true, Alignment = ColumnAlignment.Right, BackgroundColor = Color.Yellow, ForegroundColor = Color.Red },
                            new ColumnDefinition("Region"),
                        }
                    }
                },
            });

            using (WordprocessingDocument document = Open(output))
            {
                W.Body body = document.MainDocumentPart.Document.Body;
                Assert.Equal(new[] { "Before ", "table", " after" }, body.ChildElements.Where(e => !(e is W.SectionProperties)).Select(e => e is W.Table ? "table" : e.InnerText));
                W.Table table = body.Elements<W.Table>().Single();
                Assert.Equal(new[]
                {
                    new[] { "Total amount", "Region" },
                    new[] { "1.3", "North" },
                    new[] { "n/a", "South" },
                    new[] { "2.5", "East" },
                    new[] { "3.8", "" },
                }, Cells(table).Select(r => r.ToArray()).ToArray());

                W.TableCell header = table.Elements<W.TableRow>().First().Elements<W.TableCell>().First();
                Assert.Equal("000000", header.TableCellProperties.Shading.Fill.Value);
                Assert.NotNull(header.Descendants<W.Run>().Single().RunProperties.Bold);

                W.TableCell total = table.Elements<W.TableRow>().Last().Elements<W.TableCell>().First();
                Assert.Equal("FFFF00", total.TableCellProperties.Shading.Fill.Value);
                Assert.Equal("FF0000", total.Descendants<W.Run>().Single().RunProperties.Color.Val.Value);
                Assert.NotNull(total.Descendants<W.Run>().Single().RunProperties.Bold);
                Assert.Equal(W.JustificationValues.Right, total.Descendants<W.Justification>().Single().Val.Value);
                Assert.NotNull(total.TableCellProperties.TableCellBorders.LeftBorder);
                Assert.Null(table.Elements<W.TableRow>().ElementAt(1).Descendants<W.Bold>().FirstOrDefault());
            }
        }

        [Fact]
        public void List_BecomesTable_WithConfigTextRules_AndEmptyListShowsNoItems()
        {
            MemoryStream output = new MemoryStream();
            var generator = new WordReportsGenerator();
            generator.Config.TrueText = "Yes";
            generator.Config.FalseText = "No";
            generator.Config.MinValueDateText = "-";
            generator.GenerateWordReport(Template(null, null, P("%Orders%"), P("%None%")), output, new Dictionary<string, ReplacementItem>
            {
                { "%Orders%", new ReplacementItem { Value = new List<Order>
                    {
                        new Order { CustomerName = "Ann", Quantity = 2, Paid = true, State = OrderState.InTransit, Shipped = DateTime.MinValue },
                    } } },
                { "%None%", new ReplacementItem { Value = new List<Order>() } },
            });

            using (WordprocessingDocument document = Open(output))
            {
                List<W.Table> tables = document.MainDocumentPart.Document.Body.Elements<W.Table>().ToList();
                Assert.Equal(2, tables.Count);
                Assert.Equal(new[] { "Customer Name", "Quantity", "Paid", "State", "Shipped" }, Cells(tables[0])[0]);
                Assert.Equal(new[] { "Ann", "2", "Yes", "In Transit", "-" }, Cells(tables[0])[1]);

                // The no-items row is one cell spanning all five columns.
                W.TableRow message = tables[1].Elements<W.TableRow>().Last();
                Assert.Equal("No Items", message.InnerText);
                Assert.Equal(5, message.Elements<W.TableCell>().Single().TableCellProperties.GridSpan.Val.Value);
                Assert.Single(message.Descendants<W.Paragraph>());
            }
        }

        [Fact]
        public void List_WithAnEmptyColumnDefinitionList_ShowsEveryProperty()
        {
            MemoryStream output = new MemoryStream();
            new WordReportsGenerator().GenerateWordReport(Template(null, null, P("%Orders%")), output, new Dictionary<string, ReplacementItem>
            {
                { "%Orders%", new ReplacementItem { Value = new List<Order> { new Order { CustomerName = "Ann" } }, ColumnDefinitions = new List<ColumnDefinition>() } },
            });

            using (WordprocessingDocument document = Open(output))
            {
                W.Table table = document.MainDocumentPart.Document.Body.Elements<W.Table>().Single();
                Assert.Equal(new[] { "Customer Name", "Quantity", "Paid", "State", "Shipped" }, Cells(table)[0]);
                Assert.Equal("Ann", Cells(table)[1][0]);
            }
        }

        [Fact]
        public void List_ColumnDefinitionNamingNoProperty_Throws()
        {
            var generator = new WordReportsGenerator();
            var replacement = new Dictionary<string, ReplacementItem>
            {
                { "%Orders%", new ReplacementItem { Value = new List<Order> { new Order() }, ColumnDefinitions = new List<ColumnDefinition> { new ColumnDefinition("Missing") } } },
            };

            Assert.Throws<WordReportsException>(() => generator.GenerateWordReport(Template(null, null, P("%Orders%")), new MemoryStream(), replacement));
        }

        [Fact]
        public void Image_BecomesPicture_ScaledToThePage_WithWrapping()
        {
            MemoryStream output = new MemoryStream();
            using (Bitmap image = new Bitmap(1248, 100))
            {
                new WordReportsGenerator().GenerateWordReport(Template(null, null, P("Logo: %Logo%!")), output, new Dictionary<string, ReplacementItem>
                {
                    { "%Logo%", new ReplacementItem { Value = image, ImageTextWrapping = TextWrapping.Square } },
                });
            }

            using (WordprocessingDocument document = Open(output))
            {
                W.Paragraph paragraph = document.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Single();
                Assert.Equal("Logo: !", string.Concat(paragraph.Descendants<W.Text>().Select(t => t.Text)));
                Wp.Anchor anchor = paragraph.Descendants<Wp.Anchor>().Single();
                Assert.NotNull(anchor.GetFirstChild<Wp.WrapSquare>());
                // 6.5 inches of text width at 96 dpi is 624 pixels: the image is halved.
                Assert.Equal(624 * 9525L, anchor.Extent.Cx.Value);
                Assert.Equal(50 * 9525L, anchor.Extent.Cy.Value);
                string id = anchor.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single().Embed.Value;
                Assert.Equal("image/jpeg", document.MainDocumentPart.GetPartById(id).ContentType);
            }
        }

        [Fact]
        public void StepApi_SetsCoreProperties_AndFormatsValues()
        {
            var generator = new WordReportsGenerator();
            generator.Config.InsertSpacesIntoEnumValues = false;
            MemoryStream output = new MemoryStream();
            using (Document document = generator.DocumentFactory(Template(null, null, P("%Paid%|%None%|%State%|%Date%|%Price%"))))
            {
                document.Author = "Ann";
                document.Title = "Orders";
                document.Subject = "May";
                document.LastSavedBy = "Bo";
                document.CreatedTime = new DateTime(2020, 5, 1, 12, 30, 0, DateTimeKind.Utc);
                generator.Replace(document, new Dictionary<string, ReplacementItem>
                {
                    { "%Paid%", new ReplacementItem { Value = false } },
                    { "%None%", new ReplacementItem { Value = null } },
                    { "%State%", new ReplacementItem { Value = OrderState.InTransit } },
                    { "%Date%", new ReplacementItem { Value = new DateTime(2020, 5, 1), CustomFormatString = "yyyy-MM-dd" } },
                    { "%Price%", new ReplacementItem { Value = 1.5, CustomFormatString = "0.00" } },
                });
                generator.SaveDocument(document, output);
            }

            using (WordprocessingDocument document = Open(output))
            {
                Assert.Equal(new[] { "False||InTransit|2020-05-01|" + 1.5.ToString("0.00") }, BodyTexts(document));
                Assert.Equal("Ann", document.PackageProperties.Creator);
                Assert.Equal("Orders", document.PackageProperties.Title);
                Assert.Equal("May", document.PackageProperties.Subject);
                Assert.Equal("Bo", document.PackageProperties.LastModifiedBy);
                Assert.Equal(new DateTime(2020, 5, 1, 12, 30, 0), document.PackageProperties.Created.Value.ToUniversalTime());
            }
        }

        [Fact]
        public void Constructor_WithInvalidLicenseKey_Throws()
        {
            Assert.ThrowsAny<Exception>(() => new WordReportsGenerator("someone", "not-a-key"));
        }
    }
}
