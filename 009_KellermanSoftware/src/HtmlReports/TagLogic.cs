/*
 * Writes report tables as HTML into the string builder shared through GenParms, reusing tag
 * fragments parsed from the template. Each public table call writes the table open tag and a
 * header row. It then writes either one no-records row or one data row per item or dictionary,
 * each preceded by group rows for changed group values, and finally the closing tag. Header, group
 * and data rows bump the shared RowCount and take its value into their ids. InsertTableText then
 * puts the collected text into the primary template in place of its sample table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using KellermanSoftware.Compare;
using KellermanSoftware.HTMLReports;

namespace KellermanSoftware.HtmlReports
{
    /// <summary>
    /// Keeps no state of its own besides the GenParms it writes through, so several instances over
    /// the same GenParms write into one shared buffer and bump one row counter.
    /// </summary>
    internal class TagLogic
    {
        #region Private
        private GenParms _parms;
        #endregion

        #region Constructor
        public TagLogic(GenParms parms)
        {
            _parms = parms;
        }
        #endregion

        #region Generate Table Rows

        /// <summary>
        /// Loads the actual table data into the template
        /// </summary>
        private void GenerateRowsWithDataFromList<T>(IList<T> list, IList<HtmlColumn> customColumnNamesAndOrder) where T : class, new()
        {
            // Starts on the normal style and flips after each data row only, so group rows written
            // between data rows do not break the alternation.
            bool isNormalRow = true;
            // Public properties of T are read once per table and handed to TypeLogic for every
            // cell and group value.
            var properties = typeof(T).GetProperties();
            foreach (var item in list)
            {
                // Bumped before any group row, so a group row takes this row's number and
                // WriteGroup bumps again. With RowCount at 1 after the header, the first item gets
                // 2, a group row above it becomes groupRow2, and the data row becomes normalRow3.
                _parms.RowCount++;

                //Check for group change
                OutputGroupFromItem(item, 
                    _parms.Settings, 
                    properties, 
                    customColumnNamesAndOrder);

                //Add indent
                _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
                // The Replace below rewrites every occurrence of Row followed by a double quote in
                // the chosen tag, turning id="normalRow" into id="normalRow5" when RowCount is 5.
                string tr = isNormalRow ? _parms.Settings.TrNormalBeginTag : _parms.Settings.TrAltBeginTag;
               
                //Add tr begin tag with id=normalRow1 or id=normalRow2
                tr = tr.Replace("Row\"", string.Format("Row{0}\"", _parms.RowCount));

                _parms.SbTables.AppendLine(tr);
                
                //Output values for each property
                foreach (HtmlColumn htmlColumn in customColumnNamesAndOrder)
                {
                    //Add indent
                    _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
                    // Each cell takes the td tag of the same style as its row, copied from the
                    // template with its attributes unchanged.
                    _parms.SbTables.AppendLine(isNormalRow ? _parms.Settings.TdNormalBeginTag : _parms.Settings.TdAltBeginTag);

                    _parms.SbTables.Append(' ', _parms.Settings.ColumnValueIndent);
                    // A grouping column's value is shown only in the group row above, so its cell
                    // in each data row is left as an empty line.
                    if (htmlColumn.ShouldGroup)
                    {
                        _parms.SbTables.AppendLine();
                    }
                    else
                    {
                        // A new TypeLogic is built for each cell; it formats the matching property
                        // of item, with the row style flag passed along.
                        TypeLogic logic = new TypeLogic(_parms);
                        var formattedValue = logic.GetFormattedPropertyValue(item, properties, htmlColumn, isNormalRow);

                        _parms.SbTables.AppendLine(formattedValue);
                    }

                    _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
                    _parms.SbTables.AppendLine("</td>");
                }
                
                _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
                _parms.SbTables.AppendLine("</tr>");

                isNormalRow = !isNormalRow;
            }
        }

        /// <summary>
        /// Loads the actual table data into the template for objects of type List[Dictionary[string,object]]
        /// </summary>
        private void GenerateTableRowsFromListDictionary(List<Dictionary<string, object>> rows, List<HtmlColumn> customColumns)
        {
            // An empty list of rows gives a single row holding the configured no-items message,
            // and the header row is still written above it.
            if (rows.Count <= 0)
            {
                GenerateNoRecordsRow(customColumns);
                return;
            }

            GenerateRowsWithDataFromListDictionary(rows, customColumns);
        }

        /// <summary>
        /// Loads the actual table data into the template
        /// </summary>
        private void GenerateRowsWithDataFromListDictionary(List<Dictionary<string, object>> rows, List<HtmlColumn> customColumns)
        {
            // Same alternation as the list version but tracked inverted: false means normal style,
            // so the first row uses TrNormalBeginTag and !isAltRow is passed where a normal-row
            // flag is expected.
            bool isAltRow = false;
            foreach (var row in rows)
            {
                // Numbered the same way as list rows, before any group row for this row is
                // written.
                _parms.RowCount++;
                
                //Check for group change
                OutputGroupFromDictionary(row, _parms.Settings, customColumns);

                //Add indent
                _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
                string tr = isAltRow ? _parms.Settings.TrAltBeginTag : _parms.Settings.TrNormalBeginTag;
                
                //Add tr begin tag with id=normalRow1 or id=normalRow2
                tr = tr.Replace("Row\"", string.Format("Row{0}\"", _parms.RowCount));

                _parms.SbTables.AppendLine(tr);
                
                //Output values for each property
                foreach (HtmlColumn htmlColumn in customColumns)
                {
                    //Add indent
                    _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
                    _parms.SbTables.AppendLine(isAltRow ? _parms.Settings.TdAltBeginTag : _parms.Settings.TdNormalBeginTag);
                    
                    _parms.SbTables.Append(' ', _parms.Settings.ColumnValueIndent);
                    if (htmlColumn.ShouldGroup)
                    {
                        _parms.SbTables.AppendLine();
                    }
                    else
                    {
                        // Each non-grouping column must be a key of every row; a missing key
                        // throws HtmlReportsException, leaving the rows written so far in the
                        // buffer.
                        if (!row.ContainsKey(htmlColumn.PropertyName))
                        {
                            throw new HtmlReportsException(htmlColumn.PropertyName + " does not exist as a column");
                        }

                        object cellValue = row[htmlColumn.PropertyName];
                        string formattedCellValue;
                        // A null value is written as the configured NullText without going through
                        // TypeLogic.
                        if (cellValue == null)
                        {
                            formattedCellValue = _parms.Config.NullText;
                        }
                        else
                        {
                            TypeLogic logic = new TypeLogic(_parms);
                            // Formatting follows each value's runtime type as resolved by
                            // TypeLogic, so values of different types in one column are each
                            // formatted by their own type.
                            Type t = logic.ResolveType(cellValue.GetType());
                            formattedCellValue = logic.ConvertTypeValueToString(t, cellValue, htmlColumn, !isAltRow);
                            
                        }

                        _parms.SbTables.AppendLine(formattedCellValue);
                    }

                    _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
                    _parms.SbTables.AppendLine("</td>");
                }
                
                _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
                _parms.SbTables.AppendLine("</tr>");

                isAltRow = !isAltRow;
            }
        }

        /// <summary>
        /// Writes one complete table for rows of name-value pairs: each column's PropertyName is
        /// looked up as a dictionary key, and its HeaderName becomes the th text.
        /// </summary>
        public void GenerateTableFromListDictionary(List<Dictionary<string, object>> rows, List<HtmlColumn> customColumns)
        {

            GenerateTableBeginTag();
            GenerateHeaderRow(customColumns);

            GenerateTableRowsFromListDictionary(rows, customColumns);

            GenerateTableEndTag();
        }

        /// <summary>
        /// Writes the configured delimiter HTML on its own line, indented by the primary template's
        /// table indent rather than the current Settings.
        /// </summary>
        public void GenerateTableDelimiter()
        {
            _parms.SbTables.Append(' ', _parms.PrimaryTemplateSettings.TableIndent);
            _parms.SbTables.AppendLine(_parms.Config.TableDelimiterHtml);
        }

        /// <summary>
        /// Writes one complete table for a typed list, with each column pulling one property of T
        /// through TypeLogic; the column list sets both which properties appear and their order.
        /// </summary>
        public void GenerateTableFromList<T>(IList<T> list, IList<HtmlColumn> customColumnNamesAndOrder) where T : class, new()
        {

            GenerateTableBeginTag();
            GenerateHeaderRow(customColumnNamesAndOrder);

            GenerateTableRowsFromList(list, customColumnNamesAndOrder);

            GenerateTableEndTag();
        }

        private void GenerateTableRowsFromList<T>(IList<T> list, IList<HtmlColumn> customColumnNamesAndOrder) where T : class, new()
        {
            // An empty list still gets the header row; this branch adds one no-records row
            // spanning all columns.
            if (list.Count == 0)
            {
                GenerateNoRecordsRow(customColumnNamesAndOrder);
                return;
            }

            GenerateRowsWithDataFromList(list, customColumnNamesAndOrder);
        }
        #endregion

        #region Groups
        
        /// <summary>
        /// Runs before each dictionary row's tr. Each grouping column, in column order, formats its
        /// value the way a normal-style cell would and writes a group row when the text differs
        /// from the last one it wrote.
        /// </summary>
        private void OutputGroupFromDictionary(Dictionary<string, object> row, TemplateSettings settings, IList<HtmlColumn> customColumnNamesAndOrder)
        {
            foreach (HtmlColumn htmlColumn in customColumnNamesAndOrder)
            {
                if (htmlColumn.ShouldGroup)
                {
                    // Grouping columns must also exist in every row; this check fires before any
                    // part of the data row is written.
                    if (!row.ContainsKey(htmlColumn.PropertyName))
                    {
                        throw new HtmlReportsException(htmlColumn.PropertyName + " does not exist as a column");
                    }
                    
                    object cellValue = row[htmlColumn.PropertyName];
                    string formattedCellValue;
                    if (cellValue == null)
                        formattedCellValue = _parms.Config.NullText;
                    else
                    {
                        TypeLogic logic = new TypeLogic(_parms);
                        Type t = logic.ResolveType(cellValue.GetType());

                        formattedCellValue = logic.ConvertTypeValueToString(t, cellValue, htmlColumn, true);
                    }

                    // Comparison is on the formatted text, so two raw values that format alike
                    // count as one group. LastGroupThatWasOutput lives on the HtmlColumn itself
                    // and is never reset here, so it carries over to later tables that reuse the
                    // same column objects.
                    if (formattedCellValue != htmlColumn.LastGroupThatWasOutput)
                    {
                        WriteGroup(settings, customColumnNamesAndOrder, formattedCellValue, htmlColumn);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one full-width row for a group value and records that value on the column, so a
        /// new group row appears only when the value changes.
        /// </summary>
        private void WriteGroup(TemplateSettings settings, IList<HtmlColumn> customColumnNamesAndOrder, string groupValue, HtmlColumn htmlColumn)
        {
            //Add indent
            _parms.SbTables.Append(' ', settings.RowIndent);
            string groupRow = settings.TrGroupBeginTag.Replace("Row\"", string.Format("Row{0}\"", _parms.RowCount));

            _parms.SbTables.AppendLine(groupRow);

            //Add indent
            _parms.SbTables.Append(' ', settings.ColumnIndent);

            // The colspan equals the count of all columns, grouping ones included, so the group
            // cell spans the whole table.
            _parms.SbTables.Append(string.Format("<td colspan=\"{0}\"", customColumnNamesAndOrder.Count));
            // Substring(3) drops the leading <td of the template's group cell tag, whose own
            // colspan TemplateSettings already removed, so <td class="g"> becomes <td colspan="4"
            // class="g">. The tag must start with those three characters.
            _parms.SbTables.AppendLine(settings.TdGroupBeginTag.Substring(3));

            _parms.SbTables.Append(' ', settings.ColumnValueIndent);
            _parms.SbTables.AppendLine(groupValue);

            _parms.SbTables.Append(' ', settings.ColumnIndent);
            _parms.SbTables.AppendLine("</td>");

            _parms.SbTables.Append(' ', settings.RowIndent);
            _parms.SbTables.AppendLine("</tr>");

            htmlColumn.LastGroupThatWasOutput = groupValue;
            // Bumped after the row is written so the data row that follows gets a fresh number.
            // When RowCount is 4 on entry and two grouping columns change, the group rows get 4
            // and 5 and the data row gets 6.
            _parms.RowCount++;
        }

        /// <summary>
        /// List counterpart of OutputGroupFromDictionary: each grouping column formats its property
        /// of item through TypeLogic with the normal-row flag and writes a group row when the text
        /// changed.
        /// </summary>
        private void OutputGroupFromItem<T>(T item, TemplateSettings settings, PropertyInfo[] properties, IList<HtmlColumn> customColumnNamesAndOrder) where T: class, new()
        {
            foreach (HtmlColumn htmlColumn in customColumnNamesAndOrder)
            {
                if (htmlColumn.ShouldGroup)
                {
                    TypeLogic logic = new TypeLogic(_parms);
                    var formattedValue = logic.GetFormattedPropertyValue(item, properties, htmlColumn, true);

                    if (formattedValue != htmlColumn.LastGroupThatWasOutput)
                    {
                        WriteGroup(settings, customColumnNamesAndOrder, formattedValue, htmlColumn);
                    }
                }
            }
        }

        #endregion

        #region Generate Table Settings

        /// <summary>
        /// Writes one row with the configured NoItemsMessage in a cell spanning all columns. It
        /// neither bumps RowCount nor numbers the tr id, so that id stays as it is in the template.
        /// </summary>
        private void GenerateNoRecordsRow(IList<HtmlColumn> customColumnNamesAndOrder)
        {
            //Add indent
            _parms.SbTables.Append(' ',_parms.Settings.RowIndent);
            _parms.SbTables.AppendLine(_parms.Settings.TrNormalBeginTag);

            //Add indent
            _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);

            _parms.SbTables.Append(string.Format("<td colspan=\"{0}\"", customColumnNamesAndOrder.Count));
            // Same splice as in WriteGroup, here applied to the normal-row td tag.
            _parms.SbTables.AppendLine(_parms.Settings.TdNormalBeginTag.Substring(3));
            
            _parms.SbTables.Append(' ', _parms.Settings.ColumnValueIndent);
            _parms.SbTables.AppendLine(_parms.Config.NoItemsMessage);
            
            _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
            _parms.SbTables.AppendLine("</td>");

            _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
            _parms.SbTables.AppendLine("</tr>");

        }

        /// <summary>
        /// Writes the th row from each column's HeaderName in list order and numbers its id, so
        /// when RowCount was 0 the header becomes tableHeaderRow1.
        /// </summary>
        private void GenerateHeaderRow(IList<HtmlColumn> customColumnNamesAndOrder)
        {
            _parms.RowCount++;
            _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
            _parms.SbTables.AppendLine(_parms.Settings.HeaderRowBeginTag.Replace("tableHeaderRow", string.Format("tableHeaderRow{0}", _parms.RowCount)));
            foreach (var item in customColumnNamesAndOrder)
            {
                //Add indent
                _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
                _parms.SbTables.AppendLine(_parms.Settings.HeaderColumnBeginTag);

                _parms.SbTables.Append(' ', _parms.Settings.ColumnValueIndent);
                _parms.SbTables.AppendLine(item.HeaderName);
                
                _parms.SbTables.Append(' ', _parms.Settings.ColumnIndent);
                _parms.SbTables.AppendLine("</th>");
            }

            _parms.SbTables.Append(' ', _parms.Settings.RowIndent);
            _parms.SbTables.AppendLine("</tr>");

        }

        /// <summary>
        /// Indented by the template's TableIndent, which TemplateSettings measures on the line of
        /// the closing &lt;/table tag.
        /// </summary>
        private void GenerateTableBeginTag()
        {
            //Add indent
            _parms.SbTables.Append(' ', _parms.Settings.TableIndent);
            _parms.SbTables.AppendLine(_parms.Settings.TableBeginTag);
        }

        private void GenerateTableEndTag()
        {
            //Add indent
            _parms.SbTables.Append(' ', _parms.Settings.TableIndent);
            _parms.SbTables.AppendLine("</table>");
        }

        /// <summary>
        /// Writes the current Settings' heading block with its text and ids changed. Text goes
        /// straight into the shared buffer in call order, so the heading lands above a table only
        /// if it is written before that table.
        /// </summary>
        public void GenerateTableHeading(string tableHeading)
        {
            // Picks the span's sample text, found between > and < by StringUtil, and swaps it for
            // tableHeading inside the span.
            string startTag = StringUtil.GetBetweenTags(_parms.Settings.TableHeadingField, ">", "<");
            string newHeadingField = _parms.Settings.TableHeadingField.Replace(startTag, tableHeading);
            string newTableHeadingBlock = _parms.Settings.TableHeadingBlock.Replace(_parms.Settings.TableHeadingField, newHeadingField);
            // Both the div id and the span id begin with tableHeading, so with TableCount 2 and a
            // double-quoted div id they become tableHeading2 and tableHeading2Field.
            newTableHeadingBlock = newTableHeadingBlock.Replace("id=\"tableHeading", string.Format("id=\"tableHeading{0}", _parms.TableCount));

            _parms.SbTables.AppendLine(newTableHeadingBlock);
        }
        #endregion

        #region Text Methods
        /// <summary>
        /// Builds the final page from the primary template: its sample heading block is removed,
        /// and its sample table block is replaced with everything collected in SbTables, so
        /// headings, tables and delimiters appear in the order they were generated.
        /// </summary>
        public string InsertTableText(string htmlText)
        {
            //Replace table heading with nothing
            htmlText =
                htmlText.Replace(_parms.PrimaryTemplateSettings.TableHeadingBlock, string.Empty);
            
            htmlText =
               htmlText.Replace(
                   _parms.PrimaryTemplateSettings.TableBlock,
                   _parms.SbTables.ToString());

            return htmlText;
        }

        /// <summary>
        /// Sets the content of the page's h1 tag through StringUtil; ReplaceTitle below does the
        /// same for the title tag.
        /// </summary>
        public string ReplaceH1(string htmlText, string h1)
        {

            return
                StringUtil.ReplaceHtmlTagValue(htmlText, "h1", h1);
        }

        public string ReplaceTitle(string htmlText, string title)
        {
            return
                StringUtil.ReplaceHtmlTagValue(htmlText, "title", title);
        }

        #endregion
    }
}
