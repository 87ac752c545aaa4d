/*
 * Tests the HTML report generator by building reports from lists of objects or dictionaries,
 * writing them to a stream or a file, and reading the output back as XML. Generate renders into
 * memory, and Parse loads the text with a leading byte order mark removed. Rows flattens one table
 * into row ids and trimmed cell texts, so each assertion compares plain strings. Definition fixes
 * an invariant culture and a date-only format, so numbers and dates render the same on any
 * machine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using KellermanSoftware.HtmlReports;
using KellermanSoftware.HTMLReports;
using Xunit;

namespace Tests.HtmlReports
{
    /// <summary>
    /// Sample row type. Without custom columns, its six public properties become six columns in
    /// declaration order, covering text, decimal, nullable int, date and bool rendering.
    /// </summary>
    public class Item
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int? Stock { get; set; }
        public DateTime Added { get; set; }
        public bool Active { get; set; }
    }

    public class HtmlReportsGeneratorTests
    {
        /// <summary>
        /// The time part is there so the date-only format can be seen to drop it.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 6, 7, 8, 0);

        /// <summary>
        /// Three rows in two categories. Pear holds a null Stock and DateTime.MinValue, and both
        /// render as empty cells by default. Grouping by Category gives two group rows.
        /// </summary>
        private static List<Item> Items()
        {
            return new List<Item>
            {
                new Item { Category = "Fruit", Name = "Apple", Price = 1234.5m, Stock = 3, Added = Day, Active = true },
                new Item { Category = "Fruit", Name = "Pear", Price = 2m, Stock = null, Added = DateTime.MinValue, Active = false },
                new Item { Category = "Veg", Name = "Leek", Price = 0.25m, Stock = 7, Added = Day, Active = true },
            };
        }

        /// <summary>
        /// Each call returns a new definition, so a test that changes Config or CustomColumns never
        /// affects another test.
        /// </summary>
        private static ReportDefinition Definition()
        {
            var definition = new ReportDefinition();
            definition.Config.DefaultCultureInfo = CultureInfo.InvariantCulture;
            definition.Config.DateTimeFormat = "yyyy-MM-dd";
            return definition;
        }

        /// <summary>
        /// ToArray copies the whole buffer whatever the stream position is, so the stream needs no
        /// rewind before it is decoded as UTF-8.
        /// </summary>
        internal static XDocument Generate(HtmlReportsGenerator generator)
        {
            var stream = new MemoryStream();
            generator.GenerateToStream(stream);
            return Parse(Encoding.UTF8.GetString(stream.ToArray()));
        }

        /// <summary>
        /// XDocument.Load succeeds only on well-formed output, so every test that uses Parse also
        /// checks that. Ignoring DTD processing lets a doctype through unresolved, and TrimStart
        /// removes a byte order mark that would otherwise come before the root element.
        /// </summary>
        internal static XDocument Parse(string html)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            using (var reader = XmlReader.Create(new StringReader(html.TrimStart('\uFEFF')), settings))
            {
                return XDocument.Load(reader);
            }
        }

        /// <summary>Rows of the n-th table (0-based) as id and trimmed cell texts</summary>
        internal static List<KeyValuePair<string, string[]>> Rows(XDocument doc, int table = 0)
        {
            // Child nodes are joined with ToString, so any element inside a cell shows up as
            // markup. Casting a missing id attribute to string gives null.
            return doc.Descendants("table").ElementAt(table).Elements("tr")
                .Select(tr => new KeyValuePair<string, string[]>(
                    (string)tr.Attribute("id"),
                    tr.Elements().Select(td => string.Concat(td.Nodes()).Trim()).ToArray()))
                .ToList();
        }

        [Fact]
        public void ListOfObjectsGivesAColumnPerPropertyAndAlternatingRows()
        {
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromList(Items(), Definition());

            var rows = Rows(Generate(generator));

            // The header row comes first, then data rows alternating between normal and alt, with
            // numbers counted from 1.
            Assert.Equal(new[] { "tableHeaderRow1", "normalRow2", "altRow3", "normalRow4" }, rows.Select(r => r.Key));
            Assert.Equal(new[] { "Category", "Name", "Price", "Stock", "Added", "Active" }, rows[0].Value);
            // Under the invariant culture, 1234.5 gets a thousands separator and two decimals. The
            // date uses the configured format without its time, and true renders as Yes.
            Assert.Equal(new[] { "Fruit", "Apple", "1,234.50", "3", "2024-05-06", "Yes" }, rows[1].Value);
            // The null Stock and DateTime.MinValue both come out as empty cells.
            Assert.Equal(new[] { "Fruit", "Pear", "2.00", "", "", "No" }, rows[2].Value);
        }

        [Fact]
        public void CustomColumnsGiveOrderHeadersFormatsAndGroupRows()
        {
            var definition = Definition();
            // The last constructor argument marks Category as the grouping column. Its value
            // appears once in a group row, and its cells in data rows stay empty. Columns follow
            // the list order, not the property order.
            definition.CustomColumns = new List<HtmlColumn>
            {
                new HtmlColumn("Category", "Kind", string.Empty, true),
                new HtmlColumn("Price", "Cost", "0.0", false),
                new HtmlColumn("Name", "Item", string.Empty, false),
            };
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromList(Items(), definition);

            var doc = Generate(generator);
            var rows = Rows(doc);

            Assert.Equal(new[] { "tableHeaderRow1", "groupRow2", "normalRow3", "altRow4", "groupRow5", "normalRow6" }, rows.Select(r => r.Key));
            Assert.Equal(new[] { "Kind", "Cost", "Item" }, rows[0].Value);
            Assert.Equal(new[] { "Fruit" }, rows[1].Value);
            // The group row's single cell spans all three columns.
            Assert.Equal("3", (string)doc.Descendants("td").First().Attribute("colspan"));
            Assert.Equal(new[] { "", "1234.5", "Apple" }, rows[2].Value);
            Assert.Equal(new[] { "", "2.0", "Pear" }, rows[3].Value);
            Assert.Equal(new[] { "Veg" }, rows[4].Value);
            // With the format 0.0, the test expects 0.25 to round up to 0.3 and 1234.5 to stay
            // 1234.5.
            Assert.Equal(new[] { "", "0.3", "Leek" }, rows[5].Value);
        }

        [Fact]
        public void EmptyListGivesTheNoRecordsRowAcrossAllColumns()
        {
            var definition = Definition();
            // With no items, the header still has all six columns from Item's properties, and one
            // cell spanning six columns carries this message.
            definition.Config.NoItemsMessage = "Nothing here";
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromList(new List<Item>(), definition);

            var doc = Generate(generator);
            var rows = Rows(doc);

            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "Nothing here" }, rows[1].Value);
            Assert.Equal("6", (string)doc.Descendants("td").Single().Attribute("colspan"));
        }

        [Fact]
        public void ListOfDictionariesTakesTheKeysOfTheFirstRowAndGroups()
        {
            // Columns come from the keys of the first dictionary in insertion order. The null in
            // the first row exercises NullText.
            var rows = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "Violation", "LongMethod" }, { "Count", 3 }, { "Seen", null } },
                new Dictionary<string, object> { { "Violation", "LongLine" }, { "Count", 12.5m }, { "Seen", Day } },
            };
            var definition = Definition();
            definition.Config.NullText = "-";
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromListDictionary(rows, definition);

            var parsed = Rows(Generate(generator));
            Assert.Equal(new[] { "tableHeaderRow1", "normalRow2", "altRow3" }, parsed.Select(r => r.Key));
            Assert.Equal(new[] { "Violation", "Count" , "Seen" }, parsed[0].Value);
            // The int 3 prints without decimals, and null becomes the NullText dash. The decimal
            // 12.5 gets two decimals, and the date uses the configured format.
            Assert.Equal(new[] { "LongMethod", "3", "-" }, parsed[1].Value);
            Assert.Equal(new[] { "LongLine", "12.50", "2024-05-06" }, parsed[2].Value);

            definition = Definition();
            definition.CustomColumns = new List<HtmlColumn> { new HtmlColumn("Count", "Count", string.Empty, true), new HtmlColumn("Missing", "Missing", string.Empty, false) };
            generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            // A custom column whose key is missing from the dictionaries makes the add fail with
            // HtmlReportsException, and the message names the key.
            var error = Assert.Throws<HtmlReportsException>(() => generator.AddTableFromListDictionary(rows, definition));
            Assert.Contains("Missing", error.Message);

            generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromListDictionary(new List<Dictionary<string, object>>(), Definition());
            // With no NoItemsMessage set, an empty dictionary list shows the default text instead.
            Assert.Equal("No records found", Rows(Generate(generator))[1].Value.Single());
        }

        [Fact]
        public void SeveralTablesShareOnePageWithHeadingsDelimiterH1AndTitle()
        {
            var definition = Definition();
            definition.H1 = "Stock report";
            // The title is given already encoded. The parsed title shows a single ampersand, so
            // the text is written without being encoded a second time.
            definition.Title = "Stock &amp; prices";
            definition.Config.TableDelimiterHtml = "<hr class=\"between\" />";
            definition.TableHeading = "First";
            definition.TemplateName = TemplateName.Ocean;
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromList(Items(), definition);
            // The same definition is reused with a new heading. The output must still show First
            // and then Second, so this change does not alter the table already added.
            definition.TableHeading = "Second";
            generator.AddTableFromListDictionary(new List<Dictionary<string, object>> { new Dictionary<string, object> { { "A", "x" } } }, definition);

            var doc = Generate(generator);

            Assert.Equal("Stock & prices", doc.Descendants("title").Single().Value);
            Assert.Equal("Stock report", doc.Descendants("h1").Single().Value);
            Assert.Equal(new[] { "First", "Second" }, doc.Descendants("span").Select(s => s.Value.Trim()));
            Assert.Equal(new[] { "tableHeading1", "tableHeading2" }, doc.Descendants("div").Select(d => (string)d.Attribute("id")));
            var body = doc.Descendants("body").Single().Elements().Select(e => e.Name.LocalName);
            // The H1 appears once at the top, and the delimiter appears only between the two
            // tables.
            Assert.Equal(new[] { "h1", "div", "table", "hr", "div", "table" }, body);
            // row ids keep counting over the tables
            Assert.Equal(new[] { "tableHeaderRow5", "normalRow6" }, Rows(doc, 1).Select(r => r.Key));
            // The Ocean template's style block must be present, which one of its colour values
            // shows.
            Assert.Contains("#006994", doc.Descendants("style").Single().Value);
        }

        [Fact]
        public void ValuesAreFormattedEncodedAndLinked()
        {
            // Each row exercises one rendering rule: markup encoding, a URL link, an email link,
            // decimal and double formatting, the minimum-date text and the false text.
            var rows = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "V", "<b>Tom & Jerry</b>" } },
                new Dictionary<string, object> { { "V", "see http://example.org/a?b=1&c=2 now" } },
                new Dictionary<string, object> { { "V", "mail ann.lee@example.org" } },
                new Dictionary<string, object> { { "V", 1234.5m } },
                new Dictionary<string, object> { { "V", 1234.5d } },
                new Dictionary<string, object> { { "V", DateTime.MinValue } },
                new Dictionary<string, object> { { "V", false } },
            };
            var definition = Definition();
            // German culture swaps the separators. The decimal 1234.5 with #,##0.000 becomes
            // 1.234,500. The double is expected to ignore DefaultDecimalFormat and show 1234,5
            // with the culture's decimal comma.
            definition.Config.DefaultCultureInfo = CultureInfo.GetCultureInfo("de-DE");
            definition.Config.DefaultDecimalFormat = "#,##0.000";
            definition.Config.MinValueDateText = "never";
            definition.Config.FalseText = "nein";
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromListDictionary(rows, definition);

            var doc = Generate(generator);
            var cells = doc.Descendants("table").Single().Elements("tr").Skip(1).Select(tr => tr.Element("td")).ToList();

            Assert.Equal("<b>Tom & Jerry</b>", cells[0].Value.Trim());
            // Value decodes the entities, and the absence of child elements proves the tags were
            // encoded as text rather than emitted as markup.
            Assert.Empty(cells[0].Elements());
            var link = cells[1].Element("a");
            // The link target must keep its query, including the ampersand, and must stop before
            // the trailing word.
            Assert.Equal("http://example.org/a?b=1&c=2", (string)link.Attribute("href"));
            Assert.Equal("color: #1f3f8f", (string)link.Attribute("style"));
            Assert.Equal("mailto:ann.lee@example.org", (string)cells[2].Element("a").Attribute("href"));
            Assert.Equal("1.234,500", cells[3].Value.Trim());
            Assert.Equal("1234,5", cells[4].Value.Trim());
            Assert.Equal("never", cells[5].Value.Trim());
            Assert.Equal("nein", cells[6].Value.Trim());
        }

        [Fact]
        public void ReportIsWrittenToAFileAndAStreamAlike()
        {
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            // This overload takes the table heading and the template text from TemplateFactory,
            // with null as the last argument.
            generator.AddTableFromList(Items(), "Items", TemplateFactory.GetTemplate(TemplateName.Plum), null);
            string path = Path.Combine(Path.GetTempPath(), "htmlreports-" + Guid.NewGuid().ToString("N") + ".html");
            generator.GenerateToFile(path);
            var stream = new MemoryStream();
            generator.GenerateToStream(stream);

            string fromFile = File.ReadAllText(path);
            File.Delete(path);
            // File.ReadAllText drops a leading byte order mark, so the mark is trimmed from the
            // stream text too before the two outputs are compared.
            Assert.Equal(fromFile, Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
            var doc = Parse(fromFile);
            Assert.Equal("Items", doc.Descendants("span").Single().Value);
            // Four rows: the header plus the three items.
            Assert.Equal(4, Rows(doc).Count);
        }

        [Fact]
        public void EveryBuiltInTemplateHoldsTheTagsTheGeneratorNeeds()
        {
            // Every TemplateName value is rendered, so a built-in template that lacks a required
            // tag makes this test fail.
            foreach (TemplateName name in Enum.GetValues(typeof(TemplateName)))
            {
                var definition = Definition();
                definition.TemplateName = name;
                var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
                generator.AddTableFromList(Items(), definition);
                Assert.Equal(4, Rows(Generate(generator)).Count);
            }
        }

        [Fact]
        public void TemplateWithABareHeadingDivAndAHeadSectionIsUsed()
        {
            var definition = Definition();
            // The template is changed to drop the heading div's class, wrap the header row in
            // thead and add a class to header cells. The generator must still find the header row
            // inside thead and keep the th attribute.
            definition.TemplateText = TemplateFactory.GetTemplate(TemplateName.Dark)
                .Replace("<div id=\"tableHeading\" class=\"tableHeading\">", "<div id=\"tableHeading\">")
                .Replace("<tr id=\"tableHeaderRow\">", "<thead><tr id=\"tableHeaderRow\">")
                .Replace("<tr id=\"groupRow\">", "</thead><tr id=\"groupRow\">")
                .Replace("<th>", "<th class=\"head\">");
            var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
            generator.AddTableFromList(Items(), definition);

            XDocument doc = Generate(generator);
            Assert.Equal("Category", Rows(doc)[0].Value[0]);
            Assert.Equal("head", (string)doc.Descendants("th").First().Attribute("class"));
        }

        [Fact]
        public void TemplateWithoutARequiredTagOrUnknownPropertyIsRefused()
        {
            string template = TemplateFactory.GetTemplate(TemplateName.Dark);
            // Each required tag is broken in turn by replacing it with a bare <tr. Adding a table
            // with that template must then fail with HtmlReportsException.
            foreach (string tag in new[] { "<tr id=\"altRow\"", "<tr id=\"groupRow\"", "<tr id=\"normalRow\"", "<span id=\"tableHeadingField\"", "<div id=\"tableHeading\"" })
            {
                var definition = Definition();
                definition.TemplateText = template.Replace(tag, "<tr");
                var generator = new HtmlReportsGenerator(string.Empty, string.Empty);
                Assert.Throws<HtmlReportsException>(() => generator.AddTableFromList(Items(), definition));
            }

            var unknown = Definition();
            // Add is called directly on CustomColumns, so a new definition must have a non-null
            // list. A column naming a property Item lacks throws ArgumentException. Generating
            // before any table is added throws HtmlReportsException.
            unknown.CustomColumns.Add(new HtmlColumn("Colour", "Colour", string.Empty, false));
            Assert.Throws<ArgumentException>(() => new HtmlReportsGenerator(string.Empty, string.Empty).AddTableFromList(Items(), unknown));
            Assert.Throws<HtmlReportsException>(() => new HtmlReportsGenerator(string.Empty, string.Empty).GenerateToStream(new MemoryStream()));
        }

        [Fact]
        public void LicenceKeyThatIsWrongStopsTheGenerator()
        {
            // A licence name and key that do not match must make the constructor itself throw.
            // Assert.Throws requires exactly Exception, not a subclass of it.
            Assert.Throws<Exception>(() => new HtmlReportsGenerator("Jane Buyer", "PLACEHOLDER"));
        }
    }
}
