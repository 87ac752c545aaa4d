#region Using

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace TortaliaSoftware.NinjaDatabasePro
{
   /// <summary>
   /// This class is used to store a single value it has no relation to other indexes.
   /// Think of this as a dictionary where we do not support multiple values with the same key. 
   /// </summary>
   /// <typeparam name="T"></typeparam>
   /// <typeparam name="TIndex"></typeparam>
   public class SingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class,new()
   {
        
       /// <summary>
       /// Used to serialize the items
       /// </summary>
       protected Dictionary<TIndex, SingleIndexRecord<T, TIndex>> UniqueItems = new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>();

       /// <summary>
       /// Used to serialize the items
       /// </summary>
       protected List<SingleIndexRecord<T, TIndex>> NonUniqueItems = new List<SingleIndexRecord<T, TIndex>>();

        /// <summary>
        /// Used to serialize the items. Use NonUniqueItems
        /// </summary>
       public override Dictionary<Int64, TIndex> SerializedDictionary
       {
           // ToDictionary throws on a repeated primary key, so NonUniqueItems must hold at most
           // one record per primary key for the index to save.
           get { return (from c in NonUniqueItems select c).ToDictionary(c => c.PrimaryKey, c => c.Index); }
           set 
           {
               // The setter replaces the contents rather than merging, sizing the list to the
               // incoming count.
               NonUniqueItems = new List<SingleIndexRecord<T, TIndex>>(value.Count);

               // UniqueItems is rebuilt only for exact-match indexes; other styles keep whatever
               // dictionary they had, which lookups never read.
               if (Style == IndexSearchStyle.ExactMatchOnly)
               {
                   UniqueItems = new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>(value.Count);
               }

               foreach (var item in value.Select(index => new SingleIndexRecord<T, TIndex>(this, index.Key, index.Value)))
               {
                   NonUniqueItems.Add(item);
                   
                   if (Style == IndexSearchStyle.ExactMatchOnly && item.Index != null)
                   {
                       // Dictionary.Add throws on a duplicate index value, so loading data with
                       // two records sharing a value fails for an exact-match index.
                       UniqueItems.Add(item.Index, item);
                   }
               }
           }
       }

        /// <summary>
        /// Clear the lazy load value out of the objects
        /// </summary>
       public override void ClearLazyLoadedValues()
       {
           // Only the cached value is dropped; the key and index value stay, so the index does not
           // become dirty.
           foreach (SingleIndexRecord<T, TIndex> item in NonUniqueItems)
           {
               item.LazyValue = null;
           }
       }

        /// <summary>
        /// Clear all indexes 
        /// </summary>
       public override void Clear()
       {
           IsDirty = true;
           // An empty list is already in order, so no sort is pending.
           NeedsSorted = false;
           
           UniqueItems.Clear();
           NonUniqueItems.Clear();          
       }
       
       /// <summary>
       /// Insert a value into the index
       /// </summary>
       /// <param name="primaryKey">Key value</param>
       /// <param name="indexValue">Value</param>
       public override void Insert(long primaryKey, object indexValue)
       {
           // The value is converted before any state changes, so a failed conversion leaves the
           // index untouched.
           TIndex typedValue = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));
          

           var newItem = new SingleIndexRecord<T, TIndex>(this, primaryKey, typedValue);
           IsDirty = true;
           NeedsSorted = true;
           
           if (Style == IndexSearchStyle.ExactMatchOnly && typedValue != null)
           {
               // The uniqueness check runs before the record is added to either collection, so a
               // violation leaves both unchanged apart from the dirty and sort flags set above.
               if (UniqueItems.ContainsKey(typedValue))
               {
                   throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName));
               }

               UniqueItems.Add(typedValue, newItem);
           }

           
           // Insert does not check for an existing record with the same primary key; a second
           // insert for one key adds a second entry to this list.
           NonUniqueItems.Add(newItem);
           
       }
       
       /// <summary>
       /// Update if one already exist
       /// </summary>
       /// <param name="primaryKey">Key value</param>
       /// <param name="indexValue">Value</param>
       public override void Update(long primaryKey, object indexValue)
       {
           //For unique index this is a simple fetch event
           if (Style == IndexSearchStyle.ExactMatchOnly)
           {
               TIndex typedValue = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));
               
               // If the value already belongs to this same record, nothing changes in the unique
               // dictionary.
               if (typedValue != null && UniqueItems.ContainsKey(typedValue))
               {
                   //Same value for another record is a primary key violation
                   if (UniqueItems[typedValue].PrimaryKey != primaryKey)
                   {
                       string message = Common.BuildUniqueIndexViolationMessage(indexValue.ToString(), primaryKey,
                                                                                ClassName, IndexName);
                       throw new NinjaDbProException(message);
                   }
               }
               else
               {
                   //Remove the old key
                   bool found = false;
                   TIndex oldKey = default(TIndex);
                   // The dictionary is keyed by value, so the record's old entry can only be found
                   // by scanning for its primary key.
                   foreach (var item in UniqueItems)
                   {
                       if (item.Value.PrimaryKey == primaryKey)
                       {
                           found = true;
                           oldKey = item.Key;
                           break;
                       }
                   }
                   if (found)
                   {
                       UniqueItems.Remove(oldKey);
                   }

                   SingleIndexRecord<T, TIndex> newRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, typedValue);
                   // The new record here is a separate object from the one kept in NonUniqueItems
                   // for the same key.
                   if (typedValue != null)
                       UniqueItems.Add(typedValue, newRecord);
                   IsDirty = true;
               }
           }

           // Both styles also keep NonUniqueItems, which serialization and sorting use, so it is
           // updated here as well.
           TIndex newValue = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

           var foundRecord = (from c in NonUniqueItems where c.PrimaryKey == primaryKey select c).FirstOrDefault();

           // Update acts as an upsert: a primary key that is not yet indexed is added as a new
           // record.
           if (foundRecord == null)
           {
               foundRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, newValue);
               NonUniqueItems.Add(foundRecord);
               IsDirty = true;
               NeedsSorted = true;
           }
           else //update
           {
               //found the record
               if (!Common.Compare<TIndex>(foundRecord.Index, newValue))
               {
                   foundRecord.Index = newValue;
                   // The cached value belonged to the old index value, so it is cleared.
                   foundRecord.LazyValue = null;
                   IsDirty = true;
                   NeedsSorted = true;
               }
               
           }

       }

       /// <summary>
       /// Delete the index and primary key
       /// </summary>
       /// <param name="primaryKey">Primary key</param>
       public override void Delete(long primaryKey)
       {
           if (Style == IndexSearchStyle.ExactMatchOnly)
           {
               //Remove the old key in our lookup dictionary
               if (UniqueItems.Any(c => c.Value.PrimaryKey == primaryKey))
               {
                   // Any() has just confirmed a match, so First() cannot throw here.
                   TIndex oldKey = (from c in UniqueItems where c.Value.PrimaryKey == primaryKey select c).First().Key;
                   UniqueItems.Remove(oldKey);
                   IsDirty = true;
               }
           }

           // Only the first record with this primary key is removed.
           var foundItem = (from c in NonUniqueItems where c.PrimaryKey == primaryKey select c).FirstOrDefault();

           if (foundItem != null)
           {
               NonUniqueItems.Remove(foundItem);
               IsDirty = true;
           }
       }

        /// <summary>
        /// Get the primary keys that match this index
        /// </summary>
        /// <param name="indexValue">A specific value for the index ex. 33  </param>
        /// <returns></returns>
       public override List<long> GetPrimaryKeys(object indexValue)
       {
           TIndex typedValue = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

           // This is a linear scan by value equality whatever the style, and it does not depend on
           // the list being sorted.
           var results = (from c in NonUniqueItems where Common.Compare(c.Index, typedValue) select c.PrimaryKey).ToList();

           return results;
       }

        /// <summary>
        /// Get all primary keys ordered by index descending
        /// </summary>
       public override List<long> GetAllPrimaryKeysDescending()
       {
           // This orders a copy every time and leaves NeedsSorted and the stored order as they
           // are.
           return (from c in NonUniqueItems orderby c.Index descending select c.PrimaryKey).ToList();
       }

       /// <summary>
       /// Get all primary keys ordered by index 
       /// </summary>
       public override List<long> GetAllPrimaryKeys()
       {
           if (NeedsSorted)
           {
               // Sorting is deferred until keys are read, so a run of inserts costs one sort.
               // SortIndex itself does not reset the flag.
               SortIndex();
               NeedsSorted = false;
           }

           return (from c in NonUniqueItems select c.PrimaryKey).ToList();
       }
       
       /// <summary>
       /// Sort the internal indexes
       /// </summary>
       public override void SortIndex()
       {
           //Sort the non unique dictionary
           NonUniqueItems = (from c in NonUniqueItems orderby c.Index select c).ToList();
       }

       /// <summary>
       /// Return all index records
       /// </summary>
       /// <returns></returns>
       public override List<SingleIndexRecord<T, TIndex>> Query()
       {
           // This returns the live list, not a copy; a caller that changes it also changes the
           // index.
           return NonUniqueItems;
       }

       /// <summary>
       /// Return records that exactly match the index value
       /// </summary>
       /// <param name="indexValue"></param>
       /// <returns></returns>
       public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
       {
           List<SingleIndexRecord<T, TIndex>> result = null;

           result = new List<SingleIndexRecord<T, TIndex>>();

           if (Style == IndexSearchStyle.ExactMatchOnly && indexValue != null)
           {
               // Exact-match indexes answer with a single dictionary lookup, giving at most one
               // record.
               if (UniqueItems.ContainsKey(indexValue))
               {
                   result.Add(UniqueItems[indexValue]);
               }
           }
           else
           {
               result.AddRange((from c in NonUniqueItems where Common.Compare(c.Index, indexValue) select c));
           }

           return result;
       }
   }
}
