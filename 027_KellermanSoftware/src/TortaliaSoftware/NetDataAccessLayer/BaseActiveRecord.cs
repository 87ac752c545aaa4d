using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace TortaliaSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Allows you to inherit from this class to create an active record database class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseActiveRecord<T> where T: class, new()
    {
        /// <summary>
        /// A session DataHelper available to all code
        /// </summary>
        public IDataHelper Helper
        {
            get
            {
                // Every access calls SessionFactory again and no instance is kept in a field, so
                // each call below asks the factory for the session helper at that moment.
                return DataHelper.SessionFactory();
            }
        }

        /// <summary>
        /// Active record save.  Inserts or updates the record.
        /// </summary>
        public void Save()
        {
            // This passes this, typed as BaseActiveRecord<T>, not as T, so Helper.Save is bound
            // through the base-class type.
            Helper.Save(this);
        }

        /// <summary>
        /// Saves a record and all its child records
        /// </summary>
        public void SaveWithChildren()
        {
            Helper.SaveWithChildren(this);
        }

        /// <summary>
        /// Bulk save of many items
        /// </summary>
        /// <param name="list"></param>
        public void Save(List<T> list)
        {
            // The list is saved through Helper, and this record's own state is not used. Any
            // instance can save any List<T>, including one that does not contain it.
            Helper.Save<T>(list);
        }

        /// <summary>
        /// Active record delete.  Deletes the record
        /// </summary>
        public void Delete()
        {
            Helper.Delete(this);
        }

        /// <summary>
        /// Deletes a record and all its child records
        /// </summary>
        public void DeleteWithChildren()
        {
            Helper.DeleteWithChildren(this);
        }

        /// <summary>
        /// Search for records with the include and contains properties
        /// </summary>
        /// <param name="searchParameters"> Property.Include, Property.Contains</param>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<T> Search(T searchParameters, string orderBy, int page, int pageSize)
        {
            // searchParameters is a separate T, not this record. Any instance, even new T(), gives
            // the same result for the same arguments.
            return Helper.Search(searchParameters, orderBy, page, pageSize);
        }

        /// <summary>
        /// Count the number of records that meet the search criteria
        /// </summary>
        /// <param name="searchParameters"> Property.Include, Property.Contains</param>
        /// <returns></returns>
        public long SearchCount(T searchParameters)
        {
            return Helper.SearchCount(searchParameters);
        }

        /// <summary>
        /// Active record load of all records
        /// </summary>
        /// <returns></returns>
        public List<T> LoadAll()
        {
            // This is an instance method, but it reads nothing from this. The rows returned depend
            // only on T.
            return Helper.LoadAll<T>();
        }

        /// <summary>
        /// Load all records order by property or properties
        /// </summary>
        /// <param name="orderBy">The or separated list of properties to order by</param>
        /// <returns></returns>
        public List<T> LoadAll(string orderBy)
        {
            return Helper.LoadAll<T>(orderBy);
        }

        /// <summary>
        /// Active record load of one record.  Returns the first record in the table.
        /// </summary>
        /// <returns></returns>
        public T LoadOne()
        {
            return Helper.LoadOne<T>();
        }

        /// <summary>
        /// Load one record by using property and value pairs
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public T LoadOne(Dictionary<string, object> parameters)
        {
            // Keys in parameters are property names, and the values are what those properties are
            // matched against.
            return Helper.LoadOne<T>(parameters);
        }
        
        /// <summary>
        /// Active record load of one record by the primary key value
        /// </summary>
        /// <returns></returns>
        public T LoadOne(object primaryKey)
        {
            // This uses the primary key value passed in, not this record's own key.
            return Helper.LoadByPrimaryKey<T>(primaryKey);
        }

        /// <summary>
        /// Loads a record by the primary key value and loads all lazy loaded children recursively
        /// </summary>
        /// <param name="primaryKeyValue"></param>
        /// <returns></returns>
        public T LoadWithChildren(object primaryKeyValue)
        {
            // Only the key is used. A new object is returned, and this instance is not filled in
            // place.
            return Helper.LoadWithChildren<T>(primaryKeyValue);
        }
        
        /// <summary>
        /// Active record load with children
        /// </summary>
        /// <typeparam name="TR"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        public TR LoadWithChildren<TR>(TR entity) where TR : class, new()
        {
            // TR is independent of T, so this can load children for an entity of any class type,
            // not only this record's type.
            return Helper.LoadWithChildren(entity);
        }
        /// <summary>
        /// Loads entity or entities that match the SQL WHERE clause
        /// </summary>
        /// <typeparam name="TR"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public List<TR> LoadWhere<TR>(string whereClause, Dictionary<string, object> parms) where TR : class, new()
        {
            // TR is independent of T, so the WHERE clause is run against TR's table, not
            // necessarily this record's table.
            return Helper.LoadWhere<TR>(whereClause, parms);
        }

        /// <summary>
        /// Loads entity or entities that match the SQL WHERE clause order by
        /// </summary>
        /// <typeparam name="TR"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parms"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<TR> LoadWhere<TR>(string whereClause, Dictionary<string, object> parms, string orderBy) where TR : class, new()
        {
            return Helper.LoadWhere<TR>(whereClause, parms, orderBy);
        }

        /// <summary>
        /// Active Record load a paged recordset of ordered items
        /// </summary>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<T> LoadPage(string orderBy, int page, int pageSize)
        {
            // page and pageSize go to Helper unchanged, with no range check here.
            return Helper.LoadPage<T>(orderBy, page, pageSize);
        }
        
        /// <summary>
        /// Active record load of the lookup table.  All records will be cached.  
        /// </summary>
        /// <returns></returns>
        public List<T> LoadLookup()
        {
            return Helper.LoadLookup<T>();
        }

        /// <summary>
        /// Active record count of records
        /// </summary>
        /// <returns></returns>
        public long Count()
        {
            return Helper.Count<T>();
        }

        /// <summary>
        /// Returns an IQueryable you can use LINQ on
        /// </summary>
        /// <returns></returns>
        public IQueryable<T> CreateQuery()
        {
            // This returns a query for T that can be filtered further with LINQ.
            return Helper.CreateQuery<T>();    
        }

        /// <summary>
        /// Load a property that has been marked as lazy
        /// </summary>
        /// <typeparam name="TC"></typeparam>
        /// <param name="propertyLambda"></param>
        /// <returns></returns>
        public TC GetLazyValue<TC>(Expression<Func<BaseActiveRecord<T>, TC>> propertyLambda) where TC : class, new()
        {
            // The lambda is typed on BaseActiveRecord<T>, not on T. A derived entity's own
            // property can only be selected by casting inside the lambda. The receiver passed is
            // this, typed as the base class.
            return Helper.GetLazyValue<BaseActiveRecord<T>, TC>(this, propertyLambda);
        }
    }
}
