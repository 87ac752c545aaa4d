/*
 * Fills a template document by replacing placeholder text with plain values, with tables built
 * from a DataTable or a list of objects, or with images, and then saves the result to a path or a
 * stream. Each public GenerateWordReport overload opens the source with DocumentFactory, runs
 * Replace, then calls SaveDocument. The list-of-dictionaries form first copies the body once for
 * each extra dictionary and applies each dictionary only to its own copy, tracking each copy's
 * paragraph index range. All paragraph-level work goes through three shared fields: a paragraph
 * source function, a cached paragraph list and a current index. Each single replacement step
 * either moves that index forward or leaves it in place after a paragraph is removed. Every
 * replacement call overwrites these fields, so two replacements running at once on one instance
 * would interfere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using KellermanSoftware.DocXWR;
using KellermanSoftware.Licensing;
using Image = System.Drawing.Image;

namespace KellermanSoftware.WordReports
{
    public class WordReportsGenerator
    {
        /// <summary>
        /// Returns the paragraph list being worked on, which may be the body or one header or
        /// footer. It is called again whenever the cache is cleared, so edits that add or remove
        /// paragraphs are picked up.
        /// </summary>
        private Func<IList<Paragraph>> _getParagraphsFunc;
        /// <summary>
        /// Cache of the list from _getParagraphsFunc. Setting it to null makes the next Paragraphs
        /// read fetch a fresh list.
        /// </summary>
        private IList<Paragraph> _paragraphs;
        /// <summary>
        /// Index of the paragraph the next single-step Replace works on. Steps move it forward by
        /// one, by more after a table insertion, or not at all when the paragraph was removed and
        /// the next one has moved into its slot.
        /// </summary>
        private int _currentParagraphIndex;

        /// <summary>
        /// Runs the license check with empty credentials. Like the other constructor, it throws if
        /// the check fails.
        /// </summary>
        public WordReportsGenerator() : this(string.Empty, string.Empty)
        {
        }

        public WordReportsGenerator(string userName, string licenseKey)
        {
            // The check runs before Config is created, so a failed check throws and no usable
            // instance exists.
            CheckLicense(userName, licenseKey);

            Config = new Configuration();
        }

        /// <summary>
        /// The project code is built from the assembly's major version: major version 3 gives
        /// "DOCX-V3". A failed check throws with the library's AdditionalInfo text, so this method
        /// only ever returns true.
        /// </summary>
        private bool CheckLicense(string userName, string licenseKey)
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            string projectCode = "DOCX-V" + version;
            string projectName = "Word Reports";
            string projectUrl = "https://vendor.example/products/net-word-reports";

            LicensingLibrary licensingLibrary = new LicensingLibrary(projectCode, projectName, projectUrl, userName, licenseKey);
            bool result = licensingLibrary.CheckLicense();

            if (!result)
            {
                throw new Exception(licensingLibrary.AdditionalInfo);
            }

            return true;
        }

        private IList<Paragraph> Paragraphs
        {
            // Loads the list on first access after each reset, then reuses it until _paragraphs is
            // set to null again.
            get { return _paragraphs ?? (_paragraphs = _getParagraphsFunc()); }
        }

        private Paragraph CurrentParagraph
        {
            // Returns null once the index is past the end. The callers dereference the result, so
            // they may only use it while the index is in range.
            get { return Paragraphs != null && _currentParagraphIndex < Paragraphs.Count ? Paragraphs[_currentParagraphIndex] : null; }
        }

        /// <summary>
        /// Created in the constructor. The private setter means callers change options on this
        /// object rather than replace it.
        /// </summary>
        public Configuration Config { get; private set; }

        /// <summary>
        /// Applies every entry to the whole document within its own Location. The using block
        /// disposes the document after it has been saved.
        /// </summary>
        public void GenerateWordReport(string sourceDocumentPath, string outputDocumentPath, Dictionary<string, ReplacementItem> replacement)
        {
            if (sourceDocumentPath == null) throw new ArgumentNullException("sourceDocumentPath");
            if (outputDocumentPath == null) throw new ArgumentNullException("outputDocumentPath");
            if (replacement == null) throw new ArgumentNullException("replacement");

            using (Document document = DocumentFactory(sourceDocumentPath))
            {
                Replace(document, replacement);
                SaveDocument(document, outputDocumentPath);
            }
        }

        /// <summary>
        /// Repeats the template body once for each dictionary in the list. An empty list saves the
        /// source unchanged.
        /// </summary>
        public void GenerateWordReport(string sourceDocumentPath, string outputDocumentPath, List<Dictionary<string, ReplacementItem>> replacement)
        {
            if (sourceDocumentPath == null) throw new ArgumentNullException("sourceDocumentPath");
            if (outputDocumentPath == null) throw new ArgumentNullException("outputDocumentPath");
            if (replacement == null) throw new ArgumentNullException("replacement");

            using (Document document = DocumentFactory(sourceDocumentPath))
            {
                Replace(document, replacement);
                SaveDocument(document, outputDocumentPath);
            }
        }

        /// <summary>
        /// Same flow as the path overload, but reads from and saves to streams supplied by the
        /// caller.
        /// </summary>
        public void GenerateWordReport(Stream sourceDocumentStream, Stream outputDocumentStream, Dictionary<string, ReplacementItem> replacement)
        {
            if (sourceDocumentStream == null) throw new ArgumentNullException("sourceDocumentStream");
            if (outputDocumentStream == null) throw new ArgumentNullException("outputDocumentStream");
            if (replacement == null) throw new ArgumentNullException("replacement");

            using (Document document = DocumentFactory(sourceDocumentStream))
            {
                Replace(document, replacement);
                SaveDocument(document, outputDocumentStream);
            }
        }

        public void GenerateWordReport(Stream sourceDocumentStream, Stream outputDocumentStream, List<Dictionary<string, ReplacementItem>> replacement)
        {
            if (sourceDocumentStream == null) throw new ArgumentNullException("sourceDocumentStream");
            if (outputDocumentStream == null) throw new ArgumentNullException("outputDocumentStream");
            if (replacement == null) throw new ArgumentNullException("replacement");

            using (Document document = DocumentFactory(sourceDocumentStream))
            {
                Replace(document, replacement);
                SaveDocument(document, outputDocumentStream);
            }
        }

        /// <summary>
        /// Opens the file read-only with FileMode.Open, so a missing file throws
        /// FileNotFoundException. It passes true where the stream overload passes false.
        /// </summary>
        public Document DocumentFactory(string sourceDocumentPath)
        {
            if (sourceDocumentPath == null) throw new ArgumentNullException("sourceDocumentPath");
            
            return new Document(File.Open(sourceDocumentPath, FileMode.Open, FileAccess.Read), true);
        }

        public Document DocumentFactory(Stream sourceDocumentStream)
        {
            if (sourceDocumentStream == null) throw new ArgumentNullException("sourceDocumentStream");

            return new Document(sourceDocumentStream, false);
        }

        /// <summary>
        /// Entries are applied one after another in dictionary order, and each scans all of its
        /// locations. Text inserted for one key can therefore be matched again by a later key.
        /// </summary>
        public void Replace(Document document, Dictionary<string, ReplacementItem> replacement)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (replacement == null) throw new ArgumentNullException("replacement");

            foreach (KeyValuePair<string, ReplacementItem> item in replacement)
            {
                Replace(document.WordDocument, item.Key, item.Value);
            }
        }

        /// <summary>
        /// Headers and footers take only the first dictionary, because they are shared by all
        /// copies. The body is then copied so that copy i belongs to dictionary i, and each
        /// dictionary is applied only inside its own range.
        /// </summary>
        public void Replace(Document document, List<Dictionary<string, ReplacementItem>> replacement)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (replacement == null) throw new ArgumentNullException("replacement");
            // An empty list leaves the document untouched.
            if (replacement.Count == 0) return;
            
            // Replace template in headers and footers
            foreach (KeyValuePair<string, ReplacementItem> item in replacement[0])
            {
                ReplaceInHeadersAndFooters(document.WordDocument, item.Key, item.Value);
            }

            // Get the number of paragraphs
            int paragraphCount = document.WordDocument.Paragraphs.Count;

            // With no body paragraphs there is nothing to copy or replace.
            if (paragraphCount == 0) return;

            // Duplicate paragraphs to achieve all necessary copies of data
            Dictionary<int, int[]> paragraphRanges = new Dictionary<int, int[]>();
            // Range 0 is the original body. With 5 paragraphs, 3 dictionaries and no page breaks,
            // the ranges become 0:[0,4], 1:[5,9] and 2:[10,14].
            paragraphRanges.Add(0, new[] { 0, paragraphCount - 1 });
            int newParagraphCount = paragraphCount;
            
            for (int i = 1; i < replacement.Count; i++)
            {
                // The page break is counted as one paragraph, so the copy starts after it. With
                // breaks, the example ranges become [0,4], [6,10] and [12,16].
                if (Config.InsertPageBreaks)
                {
                    // Insert page break
                    document.WordDocument.InsertSectionPageBreak();
                    newParagraphCount++;
                }

                // The loop only covers the original paragraphCount indexes, so copies appended in
                // earlier passes are never copied again.
                for (int paragraphIndex = 0; paragraphIndex < paragraphCount; paragraphIndex++)
                {
                    Paragraph originalParagraph = document.WordDocument.Paragraphs[paragraphIndex];

                    // A cell paragraph that is where a table starts causes the whole table to be
                    // inserted once. Other cell paragraphs fall through and are inserted one by
                    // one.
                    if (originalParagraph.ParentContainer == ContainerType.Cell)
                    {
                        Table table = document.WordDocument.Tables.Where(candidate => candidate.Index == originalParagraph.StartIndex).FirstOrDefault();

                        if (table != null)
                        {
                            document.WordDocument.InsertTable(table);
                            // Skips the table's other paragraphs. The -1 accounts for the loop's
                            // own increment: a 4-paragraph table at index 2 moves the index to 5,
                            // then to 6.
                            paragraphIndex += table.Paragraphs.Count - 1;
                            continue;
                        }
                    }

                    document.WordDocument.InsertParagraph(originalParagraph);
                }

                // The copy's range begins at the running count, which already includes any page
                // break.
                paragraphRanges.Add(i, new[] { newParagraphCount, newParagraphCount + paragraphCount - 1 });
                newParagraphCount += paragraphCount;
            }

            // Points the shared state at the body. Clearing the cache forces a reload that
            // includes the new copies.
            _getParagraphsFunc = () => document.WordDocument.Paragraphs;
            _paragraphs = null;

            // Replace template in relevant paragraphs
            for (int replacementListIndex = 0; replacementListIndex < replacement.Count; replacementListIndex++)
            {
                foreach (KeyValuePair<string, ReplacementItem> item in replacement[replacementListIndex])
                {
                    // Set current paragraph
                    _currentParagraphIndex = paragraphRanges[replacementListIndex][0];
                    while (_currentParagraphIndex <= paragraphRanges[replacementListIndex][1])
                    {
                        int currentIndex = _currentParagraphIndex;

                        // The single step moves the index by 1 for plain text, by 0 when it
                        // removed the paragraph, and by the net number of added paragraphs plus
                        // one after a table.
                        Replace(item.Key, item.Value, false);

                        // difference - 1 is the net change in paragraph count. The end of the
                        // current range and both ends of every later range shift by that amount.
                        // Example: ranges [5,9] and [10,14], and a table at 6 that adds 3
                        // paragraphs, give a difference of 4, so the ranges become [5,12] and
                        // [13,17]. A removal gives a difference of 0 and shifts them by -1.
                        int difference = _currentParagraphIndex - currentIndex;
                        if (difference != 1)
                        {
                            for (int listIndex = replacementListIndex; listIndex < replacement.Count; listIndex++)
                            {
                                int[] range = paragraphRanges[listIndex];

                                if (listIndex > replacementListIndex)
                                {
                                    range[0] += difference - 1;
                                }
                                range[1] += difference - 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does not dispose the document. In GenerateWordReport, the caller's using block does
        /// that.
        /// </summary>
        public void SaveDocument(Document document, string outputDocumentPath)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (outputDocumentPath == null) throw new ArgumentNullException("outputDocumentPath");

            document.SetProperties();
            document.WordDocument.SaveAs(outputDocumentPath);
        }

        public void SaveDocument(Document document, Stream outputDocumentStream)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (outputDocumentStream == null) throw new ArgumentNullException("outputDocumentStream");

            document.SetProperties();
            document.WordDocument.SaveAs(outputDocumentStream);
        }

        /// <summary>
        /// Location.All reaches headers, footers and body. Any other value reaches only its own
        /// part.
        /// </summary>
        private void Replace(DocX wordDocument, string replacementTemplate, ReplacementItem replacementItem)
        {
            if (replacementItem.Location == Location.All || replacementItem.Location == Location.Header)
            {
                ReplaceInHeaders(wordDocument, replacementTemplate, replacementItem);
            }
            if (replacementItem.Location == Location.All || replacementItem.Location == Location.Footer)
            {
                ReplaceInFooters(wordDocument, replacementTemplate, replacementItem);
            }
            if (replacementItem.Location == Location.All || replacementItem.Location == Location.Body)
            {
                // Passes a function rather than the list, so the list can be fetched again after
                // edits change it.
                Replace(() => wordDocument.Paragraphs, replacementTemplate, replacementItem, false);
            }
        }

        /// <summary>
        /// Each header slot that exists is processed on its own. The true flag keeps table values
        /// out of headers.
        /// </summary>
        private void ReplaceInHeaders(DocX wordDocument, string replacementTemplate, ReplacementItem replacementItem)
        {
            if (wordDocument.Headers.first != null)
            {
                Replace(() => wordDocument.Headers.first.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Headers.odd != null)
            {
                Replace(() => wordDocument.Headers.odd.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Headers.even != null)
            {
                Replace(() => wordDocument.Headers.even.Paragraphs, replacementTemplate, replacementItem, true);
            }
        }

        private void ReplaceInFooters(DocX wordDocument, string replacementTemplate, ReplacementItem replacementItem)
        {
            if (wordDocument.Footers.first != null)
            {
                Replace(() => wordDocument.Footers.first.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Footers.odd != null)
            {
                Replace(() => wordDocument.Footers.odd.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Footers.even != null)
            {
                Replace(() => wordDocument.Footers.even.Paragraphs, replacementTemplate, replacementItem, true);
            }
        }

        /// <summary>
        /// Covers every header slot and then every footer slot for each item, whatever the item's
        /// Location.
        /// </summary>
        private void ReplaceInHeadersAndFooters(DocX wordDocument, string replacementTemplate, ReplacementItem replacementItem)
        {
            if (wordDocument.Headers.first != null)
            {
                Replace(() => wordDocument.Headers.first.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Headers.odd != null)
            {
                Replace(() => wordDocument.Headers.odd.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Headers.even != null)
            {
                Replace(() => wordDocument.Headers.even.Paragraphs, replacementTemplate, replacementItem, true);
            }

            if (wordDocument.Footers.first != null)
            {
                Replace(() => wordDocument.Footers.first.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Footers.odd != null)
            {
                Replace(() => wordDocument.Footers.odd.Paragraphs, replacementTemplate, replacementItem, true);
            }
            if (wordDocument.Footers.even != null)
            {
                Replace(() => wordDocument.Footers.even.Paragraphs, replacementTemplate, replacementItem, true);
            }
        }

        /// <summary>
        /// Resets the shared state for one paragraph list. Paragraphs.Count is read again on every
        /// pass, so removals shorten the loop and the cache resets pick up insertions.
        /// </summary>
        private void Replace(Func<IList<Paragraph>> getParagraphsFunc, string replacementTemplate, ReplacementItem replacementItem, bool isHeaderOrFooter)
        {
            _getParagraphsFunc = getParagraphsFunc;
            _paragraphs = null;

            _currentParagraphIndex = 0;
            while (_currentParagraphIndex < Paragraphs.Count)
            {
                Replace(replacementTemplate, replacementItem, isHeaderOrFooter);
            }
        }

        /// <summary>
        /// Values are checked in this order: DataTable, list, image, then text. In a header or
        /// footer, a DataTable or list skips the table branches and is written as its ToString
        /// text.
        /// </summary>
        private void Replace(string replacementTemplate, ReplacementItem replacementItem, bool isHeaderOrFooter)
        {
            if (ReflectionHelper.IsDataTable(replacementItem.Value) && !isHeaderOrFooter)
            {
                Func<Table> createTableFunc = () => CreateTable((DataTable)replacementItem.Value, replacementItem.ColumnDefinitions);
                ReplaceWithTable(replacementTemplate, createTableFunc);
                return;
            }

            if (ReflectionHelper.IsList(replacementItem.Value) && !isHeaderOrFooter)
            {
                Func<Table> createTableFunc = () => CreateTable((IList)replacementItem.Value, replacementItem.ColumnDefinitions);
                ReplaceWithTable(replacementTemplate, createTableFunc);
                return;
            }

            if (ReflectionHelper.IsImage(replacementItem.Value))
            {
                ReplaceWithImage(replacementTemplate, (Image)replacementItem.Value, replacementItem.ImageTextWrapping);
                return;
            }

            // Handle normal string replacement
            string replacementString = GetReplacementString(replacementItem);
            // The count is taken before replacing so that a paragraph removed by the replacement
            // can be detected.
            int paragraphCount = Paragraphs.Count;

            CurrentParagraph.ReplaceText(replacementTemplate, replacementString);

            // When the replacement is empty and the list got shorter, the index stays put and the
            // cache is cleared, so the paragraph that moved into this slot is processed next.
            if (string.IsNullOrEmpty(replacementString) && _getParagraphsFunc().Count < paragraphCount)
            {
                _paragraphs = null;
            }
            else
            {
                _currentParagraphIndex++;
            }
        }

        /// <summary>
        /// Inserts a freshly built table at every occurrence of the template in the current
        /// paragraph, then advances the index past everything that was added.
        /// </summary>
        private void ReplaceWithTable(string replacementTemplate, Func<Table> createTableFunc)
        {
            // FindAll returns the character offsets of each occurrence within the paragraph. With
            // no match, the step just moves to the next paragraph.
            List<int> indexes = CurrentParagraph.FindAll(replacementTemplate);
            if (indexes.Count == 0)
            {
                _currentParagraphIndex++;
                return;
            }
            // Working from the last offset back to the first keeps the earlier offsets valid while
            // the insertions change the text.
            indexes.Reverse();

            DocX wordDocument = CurrentParagraph.Document;
            int totalParagraphCount = wordDocument.Paragraphs.Count;

            foreach (int startIndex in indexes)
            {
                // The count before each insertion gives the number of paragraphs that insertion
                // added.
                int paragraphCount = wordDocument.Paragraphs.Count;
                Paragraph paragraph = wordDocument.Paragraphs[_currentParagraphIndex];

                // A new table is built for each occurrence, so the same Table object is never
                // inserted twice.
                Table table = createTableFunc();
                table.AutoFit = AutoFit.Contents;

                wordDocument.InsertTable(paragraph, paragraph.StartIndex + startIndex, table);

                // The paragraph at the current index plus the number just added is cleared of the
                // template. Example: current index 6 and 2 added paragraphs give 8.
                int paragraphIndex = _currentParagraphIndex + wordDocument.Paragraphs.Count - paragraphCount;
                wordDocument.Paragraphs[paragraphIndex].ReplaceText(replacementTemplate, string.Empty);
            }

            // Remove template paragraph
            Paragraph currentParagraph = wordDocument.Paragraphs[_currentParagraphIndex];
            // The template paragraph is dropped only if it has no text left.
            if (string.IsNullOrEmpty(currentParagraph.Text))
            {
                currentParagraph.Remove();
            }

            // Moves past the net paragraphs added, plus one. Example: 20 paragraphs before and 23
            // after give +4. The cache is cleared because the list changed.
            _currentParagraphIndex += wordDocument.Paragraphs.Count - totalParagraphCount + 1;
            _paragraphs = null;
        }

        /// <summary>
        /// Checks the columns, then flattens the DataTable into headers and a value grid. DBNull
        /// becomes null, so it prints as Config.NullText.
        /// </summary>
        private Table CreateTable(DataTable dataTable, List<ColumnDefinition> columnDefinitions)
        {
            if (dataTable.Columns.Count == 0)
            {
                throw new WordReportsException("DataTable \"{0}\" doesn't contain columns", dataTable.TableName);
            }

            // Check that column definitions are correct
            if (columnDefinitions != null)
            {
                foreach (ColumnDefinition columnDefinition in columnDefinitions)
                {
                    bool success = false;

                    foreach (DataColumn column in dataTable.Columns)
                    {
                        // Names are compared case-sensitively. Any column definition without an
                        // exact match throws.
                        if (column.ColumnName == columnDefinition.ColumnName)
                        {
                            success = true;
                            break;
                        }
                    }

                    if (!success)
                    {
                        throw new WordReportsException("DataTable \"{0}\" doesn't contain column \"{1}\"", dataTable.TableName, columnDefinition.ColumnName);
                    }
                }
            }

            // Get headers
            var headers = new string[dataTable.Columns.Count];
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                headers[i] = dataTable.Columns[i].ColumnName;
            }

            // Get data
            object[,] data = new object[dataTable.Rows.Count, dataTable.Columns.Count];
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    object value = dataTable.Rows[i][j];
                    data[i, j] = (value is DBNull ? null : value);
                }
            }

            return CreateTable(headers, data, columnDefinitions);
        }

        /// <summary>
        /// Headers come from the element type's public property names. Header order and data cell
        /// order come from two separate enumerations of properties, so they line up only because
        /// both yield the same order.
        /// </summary>
        private Table CreateTable(IList list, List<ColumnDefinition> columnDefinitions)
        {
            Type elementType = ReflectionHelper.GetElementType(list);
            IEnumerable<PropertyInfo> properties = ReflectionHelper.GetPublicProperties(elementType);
            if (!properties.Any())
            {
                throw new WordReportsException(string.Format("List element type {0} doesn't contain public properties", elementType));
            }

            // Check that column definitions are correct
            if (columnDefinitions != null)
            {
                foreach (ColumnDefinition columnDefinition in columnDefinitions)
                {
                    // A column definition must name an existing public property exactly, or a
                    // WordReportsException is thrown.
                    if (!properties.Any(x => x.Name == columnDefinition.ColumnName))
                    {
                        throw new WordReportsException("List element type {0} doesn't contain public property \"{1}\"", elementType, columnDefinition.ColumnName);
                    }
                }
            }

            // Get headers
            var headers = new string[properties.Count()];
            int index = 0;
            foreach (PropertyInfo property in properties)
            {
                headers[index++] = property.Name;
            }

            // Get data
            object[,] data = new object[list.Count, headers.Length];
            for (int i = 0; i < list.Count; i++)
            {
                int j = 0;
                foreach (PropertyInfo property in properties)
                {
                    // Reads each property of each element through reflection.
                    data[i, j++] = property.GetValue(list[i], null);
                }
            }

            return CreateTable(headers, data, columnDefinitions);
        }

        /// <summary>
        /// Rows are the data rows, or one row for the empty message when there is no data, plus one
        /// row when a header is on. Example: no data with a header gives 2 rows. Columns are the
        /// column definitions when any are given, or else every header.
        /// </summary>
        private Table CreateTable(string[] headers, object[,] data, List<ColumnDefinition> columnDefinitions)
        {
            // Create table
            int rowsCount = data.GetLength(0);
            int table_rows = rowsCount == 0 ? 1 : rowsCount;
            if (Config.CreateHeader)
            {
                table_rows++;
            }
            int table_columns = columnDefinitions == null || columnDefinitions.Count == 0 ? headers.Length : columnDefinitions.Count;

            // Needs a current paragraph, because the table is created through its document.
            Table table = CurrentParagraph.Document.AddTable(table_rows, table_columns);

            // Create header
            if (Config.CreateHeader)
            {
                if (columnDefinitions == null || columnDefinitions.Count == 0)
                {
                    for (int i = 0; i < headers.Length; i++)
                    {
                        FillHeader(table.Rows[0].Cells[i], headers[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < columnDefinitions.Count; i++)
                    {
                        // An empty HeaderText falls back to the column name.
                        string columnName = string.IsNullOrEmpty(columnDefinitions[i].HeaderText) ? columnDefinitions[i].ColumnName : columnDefinitions[i].HeaderText;
                        FillHeader(table.Rows[0].Cells[i], columnName);
                    }
                }
            }

            // Fill data
            if (rowsCount == 0)
            {
                // The message row is the first row after the header, if there is one.
                Row row = table.Rows[Config.CreateHeader ? 1 : 0];

                // Add message about empty list, that always appears in the first column
                row.Cells[0].Paragraphs[0].InsertText(Config.NoItemsMessage);
                row.Cells[0].Paragraphs[0].Alignment = Alignment.center;

                // Merge into one cell, if there are more than one column
                if (row.Cells.Count > 1)
                {
                    // Merges every cell of the row so the message spans the table.
                    row.MergeCells(0, row.Cells.Count - 1);
                }

                // Remove unnecessary paragraphs
                int paragraphIndex = 1;
                while (paragraphIndex < row.Cells[0].Paragraphs.Count)
                {
                    Paragraph paragraph = row.Cells[0].Paragraphs[paragraphIndex];

                    if (string.IsNullOrEmpty(paragraph.Text))
                    {
                        paragraph.Remove();
                    }
                    else
                    {
                        paragraphIndex++;
                    }
                }

                SetBorders(row.Cells[0]);
            }
            else
            {
                // Filled while the first row is processed and reused for later rows and for the
                // total row. Column definitions were already checked against the headers, so the
                // search always finds its column.
                var columnIndexes = new Dictionary<int, int>(); // key == columnDefintionsIndex, value == dataIndex

                for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
                {
                    Row row = Config.CreateHeader ? table.Rows[rowIndex + 1] : table.Rows[rowIndex];

                    if (columnDefinitions == null || columnDefinitions.Count == 0)
                    {
                        // Just add all data without column definitions
                        for (int dataIndex = 0; dataIndex < data.GetLength(1); dataIndex++)
                        {
                            // Without column definitions, cells get default formatting and left
                            // alignment.
                            string value = GetValueString(data[rowIndex, dataIndex], null, null);
                            row.Cells[dataIndex].Paragraphs[0].Alignment = Alignment.left;
                            row.Cells[dataIndex].Paragraphs[0].InsertText(value);
                            SetBorders(row.Cells[dataIndex]);
                        }
                    }
                    else
                    {
                        for (int columnDefintionsIndex = 0; columnDefintionsIndex < columnDefinitions.Count; columnDefintionsIndex++)
                        {
                            int dataIndex = 0;
                            if (columnIndexes.ContainsKey(columnDefintionsIndex))
                            {
                                dataIndex = columnIndexes[columnDefintionsIndex];
                            }
                            else
                            {
                                while (dataIndex < headers.Length)
                                {
                                    if (headers[dataIndex] == columnDefinitions[columnDefintionsIndex].ColumnName)
                                    {
                                        columnIndexes.Add(columnDefintionsIndex, dataIndex);
                                        break;
                                    }
                                    dataIndex++;
                                }
                            }

                            // customFormatString is null here, so only the column definition's
                            // format string applies.
                            string value = GetValueString(data[rowIndex, dataIndex], null, columnDefinitions[columnDefintionsIndex]);
                            row.Cells[columnDefintionsIndex].Paragraphs[0].InsertText(value);
                            row.Cells[columnDefintionsIndex].Paragraphs[0].Alignment = ColumnAlignmentToAlignment(columnDefinitions[columnDefintionsIndex].Alignment);
                            row.Cells[columnDefintionsIndex].FillColor = columnDefinitions[columnDefintionsIndex].BackgroundColor;
                            row.Cells[columnDefintionsIndex].Paragraphs[0].Color(columnDefinitions[columnDefintionsIndex].ForegroundColor);
                            SetBorders(row.Cells[columnDefintionsIndex]);
                        }
                    }
                }

                // Include total at the end of the output (only for the columns the user specified)
                if (columnDefinitions != null)
                {
                    // The total row is added after all data rows. Every column definition has an
                    // entry in columnIndexes by then, because there was at least one data row.
                    if (columnDefinitions.Any(x => x.AddTotalAtTheEnd == true))
                    {
                        Row row = table.InsertRow();

                        for (int l = 0; l < columnDefinitions.Count; l++)
                        {
                            if (columnDefinitions[l].AddTotalAtTheEnd == true)
                            {
                                // Sums the data column mapped to this column definition, then
                                // formats the sum like the cells above it.
                                object total = GetTotalValue(columnIndexes[l], data);
                                string value = GetValueString(total, null, columnDefinitions[l]);

                                row.Cells[l].Paragraphs[0].InsertText(value);
                                row.Cells[l].Paragraphs[0].Alignment = ColumnAlignmentToAlignment(columnDefinitions[l].Alignment);

                                if (columnDefinitions[l].TotalBold)
                                {
                                    row.Cells[l].Paragraphs[0].Bold();
                                }

                                row.Cells[l].FillColor = columnDefinitions[l].BackgroundColor;
                                row.Cells[l].Paragraphs[0].Color(columnDefinitions[l].ForegroundColor);
                                SetBorders(row.Cells[l]);

                            }
                        }
                    }
                }

            }

            return table;
        }

        /// <summary>
        /// Right and Center map across. Every other value becomes left.
        /// </summary>
        Alignment ColumnAlignmentToAlignment(ColumnAlignment alignment)
        {
            switch (alignment)
            {
                case ColumnAlignment.Right:
                    return Alignment.right;
                case ColumnAlignment.Center:
                    return Alignment.center;
            }

            return Alignment.left;
        }

        /// <summary>
        /// Resizes the image to fit the page, stores it once as JPEG, and inserts the same picture
        /// at every occurrence in the current paragraph.
        /// </summary>
        private void ReplaceWithImage(string replacementTemplate, Image image, TextWrapping textWrapping)
        {
            List<int> indexes = CurrentParagraph.FindAll(replacementTemplate);
            if (indexes.Count == 0)
            {
                _currentParagraphIndex++;
                return;
            }

            // Create Image
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Image fittedImage = FitImage(image);
                fittedImage.Save(memoryStream, ImageFormat.Jpeg);
                memoryStream.Seek(0, SeekOrigin.Begin);
                DocXWR.Image imageObject = CurrentParagraph.Document.AddImage(memoryStream);
                DocXWR.TextWrapping wrapping;
                switch (textWrapping)
                {
                    case TextWrapping.InLineWithText:
                        wrapping = DocXWR.TextWrapping.InLineWithText;
                        break;
                    case TextWrapping.Square:
                        wrapping = DocXWR.TextWrapping.Square;
                        break;
                    case TextWrapping.Tight:
                        wrapping = DocXWR.TextWrapping.Tight;
                        break;
                    case TextWrapping.Through:
                        wrapping = DocXWR.TextWrapping.Through;
                        break;
                    case TextWrapping.TopAndBottom:
                        wrapping = DocXWR.TextWrapping.TopAndBottom;
                        break;
                    case TextWrapping.BehindText:
                        wrapping = DocXWR.TextWrapping.BehindText;
                        break;
                    case TextWrapping.InFrontOfText:
                        wrapping = DocXWR.TextWrapping.InFrontOfText;
                        break;
                    default:
                        wrapping = DocXWR.TextWrapping.InLineWithText;
                        break;
                }
                // Any unlisted wrapping value falls back to in-line with text.
                Picture picture = imageObject.CreatePicture(wrapping);

                // Replace template with image
                while (true)
                {
                    // The search is repeated after every insertion, because removing template text
                    // moves the remaining offsets.
                    List<int> remainingIndexes = CurrentParagraph.FindAll(replacementTemplate);
                    if (remainingIndexes.Count == 0)
                    {
                        break;
                    }

                    // Only the template's last character is kept before the picture is inserted
                    // just after it. That character is then removed, leaving the picture where the
                    // template began.
                    int startIndex = remainingIndexes[0];

                    // Remove the template except its last character
                    CurrentParagraph.RemoveText(startIndex, replacementTemplate.Length - 1);

                    // Insert picture
                    CurrentParagraph.InsertPicture(picture, startIndex + 1);

                    // Remove the remaining template character
                    CurrentParagraph.RemoveText(startIndex, 1);
                }
            }

            // All occurrences have already been handled, so the step moves to the next paragraph.
            _currentParagraphIndex++;
        }

        /// <summary>
        /// The usable area is the page size minus the margins, truncated to whole numbers. An image
        /// that already fits is returned as is.
        /// </summary>
        private Image FitImage(Image originalImage)
        {
            int maxWidth = (int)CurrentParagraph.Document.PageWidth - (int)CurrentParagraph.Document.MarginLeft - (int)CurrentParagraph.Document.MarginRight;
            int maxHeight = (int)CurrentParagraph.Document.PageHeight - (int)CurrentParagraph.Document.MarginTop - (int)CurrentParagraph.Document.MarginBottom;

            if (originalImage.Width <= maxWidth && originalImage.Height <= maxHeight)
            {
                return originalImage;
            }

            // Get resized image values
            double aspectRatio = (double)originalImage.Width / originalImage.Height;
            int resultWidth = maxWidth;
            int resultHeight = (int)Math.Round(resultWidth / aspectRatio);
            if (resultHeight > maxHeight)
            {
                resultHeight = maxHeight;
                resultWidth = (int)Math.Round(resultHeight * aspectRatio);
            }

            // Create new Bitmap
            Bitmap resultImage = new Bitmap(originalImage, resultWidth, resultHeight);

            // Correct quality of resized image
            using (Graphics graphics = Graphics.FromImage(resultImage))
            {
                // The original is redrawn onto the resized bitmap with bilinear interpolation.
                graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                graphics.DrawImage(originalImage, 0, 0, resultImage.Width, resultImage.Height);
            }

            return resultImage;
        }

        /// <summary>
        /// Header cells are bold, centered, use the configured colors and have borders. Spaces are
        /// added to the name when the configuration asks for it.
        /// </summary>
        private void FillHeader(Cell cell, string value)
        {
            string newValue = Config.InsertSpacesIntoHeaderColumns ? Common.InsertSpaces(value) : value;

            cell.Paragraphs[0].InsertText(newValue);
            cell.Paragraphs[0].Bold();
            cell.Paragraphs[0].Alignment = Alignment.center;
            cell.FillColor = Config.HeaderBackgroundColor;
            cell.Paragraphs[0].Color(Config.HeaderForegroundColor);
            SetBorders(cell);
        }

        /// <summary>
        /// Plain replacements use the item's own format string and no column definition.
        /// </summary>
        private string GetReplacementString(ReplacementItem replacementItem)
        {
            return GetValueString(replacementItem.Value, replacementItem.CustomFormatString, null);
        }

        /// <summary>
        /// The checks run in this order: null, column format, bool, decimal, enum, DateTime, custom
        /// format, ToString. A column definition's format therefore wins over the bool texts and
        /// over MinValueDateText.
        /// </summary>
        private string GetValueString(object value, string customFormatString, ColumnDefinition columnDefinition)
        {
            // null value
            if (value == null)
            {
                return Config.NullText;
            }

            // IFormattable object with formatting from column definition
            if (columnDefinition != null && !string.IsNullOrEmpty(columnDefinition.CustomFormatString) && value is IFormattable)
            {
                // A null format provider uses the current culture.
                return ((IFormattable)value).ToString(columnDefinition.CustomFormatString, null);
            }

            // Boolean value
            if (ReflectionHelper.IsBoolean(value))
            {
                return (bool)value ? Config.TrueText : Config.FalseText;
            }

            // Decimal value
            if (ReflectionHelper.IsDecimal(value) && string.IsNullOrEmpty(customFormatString))
            {
                // Without a format string, decimals print as currency in the current culture, for
                // example 12.5 as "$12.50" under en-US. Table cells always pass a null format
                // string, so this applies to them unless their column has its own format.
                return ((decimal)value).ToString("c");
            }

            // Enum value
            if (ReflectionHelper.IsEnum(value) && Config.InsertSpacesIntoEnumValues)
            {
                return Common.InsertSpaces(value.ToString());
            }

            // DateTime value
            if (ReflectionHelper.IsDateTime(value))
            {
                DateTime dateTime = (DateTime)value;
                // DateTime.MinValue always prints Config.MinValueDateText at this point, whatever
                // the format string.
                if (dateTime == DateTime.MinValue)
                {
                    return Config.MinValueDateText;
                }
                if (string.IsNullOrEmpty(customFormatString))
                {
                    // With a format string, a DateTime falls through to the IFormattable branch
                    // below.
                    return dateTime.ToShortDateString();
                }
            }

            // IFormattable object with custom format string
            if (!string.IsNullOrEmpty(customFormatString) && value is IFormattable)
            {
                return ((IFormattable)value).ToString(customFormatString, null);
            }

            // Everything another
            return value.ToString();
        }

        /// <summary>
        /// Gives each of the cell's four sides a single black border of size one.
        /// </summary>
        private static void SetBorders(Cell cell)
        {
            cell.SetBorder(TableCellBorderType.Left, new Border(BorderStyle.Tcbs_single, BorderSize.one, 0, Color.Black));
            cell.SetBorder(TableCellBorderType.Top, new Border(BorderStyle.Tcbs_single, BorderSize.one, 0, Color.Black));
            cell.SetBorder(TableCellBorderType.Right, new Border(BorderStyle.Tcbs_single, BorderSize.one, 0, Color.Black));
            cell.SetBorder(TableCellBorderType.Bottom, new Border(BorderStyle.Tcbs_single, BorderSize.one, 0, Color.Black));
        }

        /// <summary>
        /// Copies out one data column and adds up its numeric values by their runtime type. Nulls
        /// and non-numeric values are skipped. If nothing is summed the result is null, which
        /// prints as Config.NullText.
        /// </summary>
        private object GetTotalValue(int columnIndex, object[,] data)
        {
            object[] column = new object[data.GetLength(0)];
            for (int i = 0; i < data.GetLength(0); i++)
            {
                column[i] = data[i, columnIndex];
            }

            object total = null;
            foreach (object value in column)
            {
                if (ReflectionHelper.IsByte(value))
                {
                    total = total == null ? (byte)value : (int)total + (byte)value;
                }
                else if (ReflectionHelper.IsDecimal(value))
                {
                    total = total == null ? (decimal)value : (decimal)total + (decimal)value;
                }
                else if (ReflectionHelper.IsDouble(value))
                {
                    total = total == null ? (double)value : (double)total + (double)value;
                }
                else if (ReflectionHelper.IsFloat(value))
                {
                    total = total == null ? (float)value : (float)total + (float)value;
                }
                else if (ReflectionHelper.IsInt(value))
                {
                    total = total == null ? (int)value : (int)total + (int)value;
                }
                else if (ReflectionHelper.IsLong(value))
                {
                    total = total == null ? (long)value : (long)total + (long)value;
                }
                else if (ReflectionHelper.IsShort(value))
                {
                    total = total == null ? (short)value : (int)total + (short)value;
                }
                else if (ReflectionHelper.IsUInt(value))
                {
                    total = total == null ? (uint)value : (uint)total + (uint)value;
                }
                else if (ReflectionHelper.IsULong(value))
                {
                    total = total == null ? (ulong)value : (ulong)total + (ulong)value;
                }
                else if (ReflectionHelper.IsUShort(value))
                {
                    total = total == null ? (ushort)value : (int)total + (ushort)value;
                }
            }

            return total;
        }
    }
}
