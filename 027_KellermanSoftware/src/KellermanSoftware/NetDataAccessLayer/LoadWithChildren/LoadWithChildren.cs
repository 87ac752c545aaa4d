using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer.Providers;

namespace KellermanSoftware.NetDataAccessLayer.LoadWithChildren
{
    /// <summary>
    /// Builds SQL to load an object and the children of it (either parents or children)
    /// </summary>
    public class LoadWithChildrenBuilder
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mapper">object with database mappings</param>
        /// <param name="provider">database provider</param>
        public LoadWithChildrenBuilder(IAutoMap mapper, IDatabaseProvider provider)
        {
            Mapper = mapper;
            Provider = provider;
            // The exact type is compared, so a subclass of MsAccessProvider does not get the
            // Access syntax.
            _isMsAccessProvider = provider.GetType() == typeof (MsAccessProvider);
        }

        #endregion

        #region Properties

        //handy cache to prevent recalcualting all the time

        /// <summary>
        /// Object with database mappings
        /// </summary>
        private IAutoMap Mapper { get; set; }

        /// <summary>
        /// Database provider
        /// </summary>
        private IDatabaseProvider Provider { get; set; }

        /// <summary>
        /// NextTable index
        /// </summary>
        private int _tableIndex;

        /// <summary>
        /// IsMsAccess
        /// </summary>
        private bool _isMsAccessProvider;

        /// <summary>
        /// Cache all aliases just in case there is more than one relationship to the same table
        /// </summary>
        private readonly Dictionary<string, string> _tableAliases = new Dictionary<string, string>();

        #endregion

        #region Methods

        /// <summary>
        /// Generates SQL text that when run against a database will load result set into a parent and chlidren
        /// </summary>
        /// <typeparam name="T">Type of object parent class</typeparam>
        /// <param name="parms">Optional parameters for the where clause (must match EXACTLY the column names)</param>
        /// <returns></returns>
        public LoadWithChildrenMap BuildSqlForLoadWithChildren<T>(Dictionary<String, Object> parms)
        {
            LoadWithChildrenMap map = new LoadWithChildrenMap();

            map.SelectClause.AppendLine("SELECT");

            Type type = typeof (T);

            // The root table must be aliased first so it gets t1. The FROM clause fixes this
            // before the fields are walked.
            Table table = Mapper.GetObjectMap(type);

            //Do BFS on relationships
            BuildSqlForFromClause(map, table);

            //Build select clause
            BuildSqlForFields(map, table);

            //Build where clause
            BuildSqlForParms(map, parms);

            //To get around access problems
            if (_isMsAccessProvider)
                AddParenthesis(map);

            return map;
        }

        /// <summary>
        /// Surrounds from clause joins in a left parenthesis
        /// FROM ()
        /// LEFT JOIN ()
        /// INNER JOIN()
        /// </summary>
        /// <param name="map"></param>
        private void AddParenthesis(LoadWithChildrenMap map)
        {
            var from = map.FromClause.ToString();
            // Counts every occurrence of "JOIN", so a table or column name that contains JOIN adds
            // extra parentheses.
            int joins = Regex.Matches(@from, "JOIN").Count;

            var lines = from.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Position 5 is just after "FROM ". With two joins the first line becomes "FROM
            // (([Country] t1)". Every join line but the last gets one ")" so the groups close in
            // order.
            int startIndex = 5; //FROM ([Country] t1 LEFT JOIN (Child....

            lines[0] = lines[0].Insert(startIndex, string.Empty.PadRight(joins, '(')) + ")";

            for (int i = 1; i < lines.Length - 1; i++)
            {
                lines[i] = lines[i] + ")";
            }

            map.FromClause = new StringBuilder(string.Join(Environment.NewLine, lines));
        }

        /// <summary>
        /// Builds the from clause
        /// </summary>
        /// <param name="map"></param>
        /// <param name="table"></param>
        private void BuildSqlForFromClause(LoadWithChildrenMap map, Table table)
        {
            string alias = GetTableAlias(map, table.TableName);

            string tableAs = string.Empty;
            // Access writes the table alias with "as". Other providers use a bare alias.
            if (_isMsAccessProvider) tableAs = " as";

            map.FromClause.AppendFormat("FROM {0}{1} {2}", Provider.Wrap(table.TableName), tableAs, alias);
        }


        /// <summary>
        /// Handles duplicates
        /// </summary>
        /// <param name="map"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private string GetTableAlias(LoadWithChildrenMap map, string tableName)
        {
            // One alias per table name, so two relationships to the same table share one alias and
            // one join target.
            if (_tableAliases.ContainsKey(tableName))
                return _tableAliases[tableName];

            _tableIndex++;

            // Aliases run t1, t2, and so on in the order tables are first seen.
            string alias = "t" + _tableIndex.ToString();

            _tableAliases.Add(tableName, alias);

            return alias;
        } 


        /// <summary>
        /// Builds the select clause
        /// </summary>
        /// <param name="map"></param>
        /// <param name="table"></param>
        private void BuildSqlForFields(LoadWithChildrenMap map, Table table)
        {
            //Avoid craziness with circular relationships
            if (map.MappedItems.Any(o => o.Type == table.ClassType))
                return;

            string alias = GetTableAlias(map, table.TableName);

            foreach (Field field in table.Fields)
            {
                //avoid circular references
                if (field.ForeignKeyTable == null)
                {

                    // A comma goes before every column except the very first in the whole query.
                    // The count covers columns from all tables mapped so far.
                    if (map.MappedItems.Count > 0)
                        map.SelectClause.AppendLine(",");

                    // The table alias prefix keeps column aliases unique across joined tables, for
                    // example t2 plus "First Name" gives t2_First_Name.
                    string columnAlias = string.Format("{0}_{1}", alias, field.ColumnName.Replace(" ", "_"));
                    string columnAs = string.Empty;

                    if (_isMsAccessProvider)
                        columnAs = " as";

                        //Avoids ambiguous column names
                        map.SelectClause.AppendFormat("\t{0}.{1}{2} {3}", alias, Provider.Wrap(field.ColumnName), columnAs, columnAlias);

                    LoadWithChildrenMapItem mapItem = new LoadWithChildrenMapItem();
                    mapItem.TableName = table.TableName;
                    mapItem.Type = table.ClassType;
                    mapItem.TableAlias = alias;
                    mapItem.ColumnName = field.ColumnName;
                    mapItem.ColumnAlias = columnAlias;
                    // The reader maps each column alias back to this property. A field without
                    // PropertyInfo throws here.
                    mapItem.PropertyName = field.PropertyInfo.Name;

                    map.MappedItems.Add(mapItem);

                } //not circular
            }//for each field

            //Bulid a list of foreign keys for this table and process them one by one

            foreach (Field field in table.Fields)
            {
                if (field.ForeignKeyTable != null)
                {
                   BuildSqlForParent(map, field.ForeignKeyTable, field);
                } //if there is a relationship to a parent
            }

            //Get in and out working where the current table is the parent
            BuildSqlForChildren(map, table);


        }

        /// <summary>
        /// Output from, select and table->field mapping for the parent.  Recursive method calls BuildSelectClause
        /// </summary>
        /// <param name="map"></param>
        /// <param name="parentTable">Pass in foreign key table from field</param>
        /// <param name="childField">>Pass in field</param>
        private void BuildSqlForParent(LoadWithChildrenMap map, Table parentTable, Field childField)
        {
            //Avoid craziness with circular relationships
            if (map.MappedItems.Any(o => o.Type == parentTable.ClassType))
                return;

            string tableAs = string.Empty;

            if (_isMsAccessProvider) tableAs = " as";

            string childTableAlias = GetTableAlias(map, childField.Table.TableName);
            string parentTableAlias = GetTableAlias(map, parentTable.TableName);

            // Once any LEFT JOIN exists, later parent joins are also LEFT. An inner join there
            // would drop rows whose optional child side is empty.
            string outerJoin = map.FromClause.ToString().Contains("LEFT JOIN") ? "LEFT" : "INNER";

            //Inner join is a better choice for 99% of queries
            map.FromClause.AppendLine();
            // Joins the parent's primary key to the child's foreign key column. Format argument 0
            // is not used.
            map.FromClause.AppendFormat("{6} JOIN {1}{7} {2} ON {2}.{3} = {4}.{5}", childTableAlias, Provider.Wrap(parentTable.TableName), parentTableAlias, Provider.Wrap(parentTable.PrimaryKey.ColumnName), childTableAlias, Provider.Wrap(childField.ColumnName), outerJoin, tableAs);

            //Get the parent table fields
            BuildSqlForFields(map, parentTable);

        }

        /// <summary>
        /// This method is for going in the opposite direction.  Lets say that we have three tables:
        /// Customer, Order, OrderItem mapped in LoadWithChildren&lt;Customer&gt;  We need to find the
        /// Order => OrderItems, Customer => Orders and then add the OrderItems to the result set.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="parentTable"></param>
        private void BuildSqlForChildren(LoadWithChildrenMap map, Table parentTable)
        {
            // Candidate children are associated tables with a foreign key that names this table.
            // Names are matched exactly.
            var childTables = Mapper.GetAssociatedTables(parentTable.ClassType)
                .Where(o => o.Fields.Any(f => f.ForeignKeyTable != null &&
                    f.ForeignKeyTable.TableName == parentTable.TableName))
                    .ToList();

            string parentTableAlias = GetTableAlias(map, parentTable.TableName);

            foreach (var childTable in childTables)
            {

                //Avoid craziness with circular relationships
                if (map.MappedItems.Any(o => o.Type == childTable.ClassType))
                    continue;

                // Only the first foreign key to the parent is joined. A second relationship to the
                // same parent is not used.
                Field childTableFieldFK = childTable.Fields.First(o => o.ForeignKeyTable != null &&
                                        o.ForeignKeyTable.TableName == parentTable.TableName);

                string childTableAlias = GetTableAlias(map, childTable.TableName);

                map.FromClause.AppendLine();
                // Children are always LEFT joined, so a parent with no children still returns a
                // row, and a parent with several children is repeated once per child.
                map.FromClause.AppendFormat("LEFT JOIN {0} {1} ON {1}.{2} = {3}.{4}",
                                            Provider.Wrap(childTable.TableName), childTableAlias,
                                            Provider.Wrap(childTableFieldFK.ColumnName), parentTableAlias,
                                            Provider.Wrap(parentTable.PrimaryKey.ColumnName));

                //Get the children table fields
                BuildSqlForFields(map, childTable);
            }

        }

        /// <summary>
        /// Builds the where clause
        /// </summary>
        /// <param name="map"></param>
        /// <param name="parms"></param>
        private void BuildSqlForParms(LoadWithChildrenMap map, Dictionary<String, Object> parms)
        {
            // Throws NullReferenceException when parms is null. Pass an empty dictionary for no
            // filter.
            if (parms.Count == 0)
                return;

            foreach (var parm in parms)
            {
                map.WhereClause.Append(map.WhereClause.Length == 0 ? "WHERE " : "\tAND ");

                string parmName = parm.Key;

                // Only one character is removed, which assumes a single-character prefix such as
                // "@".
                if ( parmName.StartsWith(Provider.ParameterPrefix))
                    parmName = parmName.Substring(1);

                //Search for mapping in case they used the fully qualified column name
                var mapItem = map.MappedItems.FirstOrDefault(o => o.ColumnName.ToLower() == parmName.ToLower());

                if (mapItem == null)
                {
                    map.WhereClause.AppendFormat("{0} = {1}{2}", Provider.Wrap(parmName), Provider.ParameterPrefix, parmName);
                }
                else
                {
                    string alias = mapItem.TableAlias;
                    map.WhereClause.AppendFormat("{0}.{1} = {2}{3}", alias, Provider.Wrap(parmName), Provider.ParameterPrefix, parmName);
                }
                map.WhereClause.AppendLine();
            }

        }

        #endregion
    }


    /// <summary>
    /// Helper class for SQL generation
    /// </summary>
    public class LoadWithChildrenMap
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadWithChildrenMap()
        {
            MappedItems = new List<LoadWithChildrenMapItem>();
            SelectClause = new StringBuilder();
            FromClause = new StringBuilder();
            WhereClause = new StringBuilder();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Maps the SQL to an underlying object
        /// </summary>
        public List<LoadWithChildrenMapItem> MappedItems { get; set; }

        /// <summary>
        /// SELECT [Aliased] column names
        /// </summary>
        public StringBuilder SelectClause { get; set; }

        /// <summary>
        /// FROM clause and JOIN statements
        /// </summary>
        public StringBuilder FromClause { get; set; }

        /// <summary>
        /// WHERE clause
        /// </summary>
        public StringBuilder WhereClause { get; set; }

        /// <summary>
        /// SQL that was generated
        /// </summary>
        public string SQL
        {
            // The clauses are joined with line breaks and nothing else. The WHERE clause is empty
            // when there are no parameters.
            get { return SelectClause + Environment.NewLine + FromClause + Environment.NewLine + WhereClause; }
        }

        #endregion

    }

    /// <summary>
    /// Helper class for LoadWithChildren
    /// </summary>
    public class LoadWithChildrenMapItem
    {
        /// <summary>
        /// The class type for this table
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Column alias in the generated SQL
        /// </summary>
        public string ColumnAlias { get; set; }

        /// <summary>
        /// Property name on the object
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Alias for the table 
        /// </summary>
        public string TableAlias { get; set; }


        /// <summary>
        /// Name of the table 
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Name of the column (not aliased)
        /// </summary>
        public string ColumnName { get; set; }

    }
}
