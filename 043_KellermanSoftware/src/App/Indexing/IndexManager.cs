/*
 * Keeps per-type index metadata (TableIndex objects, each holding a list of IIndex) for a
 * NinjaDbPro database. Each table's indexes are loaded lazily into an in-memory list the first
 * time they are needed, and are written back through the database's Save and Delete. Callers add
 * single-property or composite indexes, which are checked against the type's cached properties and
 * saved at once. Record inserts, updates and deletes are then pushed into every index of the type,
 * with the indexed values read by reflection. Queries find an index by name and cast it to the
 * base type the caller asks for, and rebuilds reload all records into cleared indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace App.Indexing
{
  internal sealed class IndexManager
  {
    /// <summary>
    /// Holds the loaded TableIndex list in ct and the database in Ⴅ; both are set in the
    /// constructor and are used by every method below.
    /// </summary>
    private ႥႨ.IndexContext context;
    /// <summary>
    /// Rotating key, packed character table and per-slot result cache used only by DecodeString;
    /// all three are filled by the static constructor before any call.
    /// </summary>
    private static readonly char[] stringKey;
    private static readonly char[] stringData;
    private static readonly string[] stringCache;

    /// <summary>
    /// The key entries are assigned out of order, but all eight are set before stringKey is
    /// published, so DecodeString always sees a complete key.
    /// </summary>
    static IndexManager()
    {
      stringData = new char[] { '竦', '竢', '竦', '嫋', '涾', '䌹', '哺', '̨', '̦', '̩', 'ञ', '⍘', 'ᑿ', '㪴', '\u2D6A', 'ై', '➵', '৩', 'ं', '⌫', 'ᐩ', '㫤', '\u2D2A', 'ె', '㙏', '㙅', '㙍', 'ྛ', '᠉', '㤻', 'ዽ', '㲈', '㱰', 'ᙯ', '℆', 'ྌ', 'ᠾ', '\uDAD2', '\uDA92', '\uDAD1', '킷', '\uFAF6', '춈', '\uE30A', '\uF494', '햦', '﹃', '퀕', '탷', '荒', '춛', '\uE301', '\uF4C0', '햳', '﹋', '퀞', '탷', '\uFAF2', '춝', '\uE343', '\uF487', '햩', '﹍', '퀔', '탽', '\uFAF2', '춮', '\uE31B', '\uF485', '햣', '﹊', '퀹', '\uE603', '\uE64E', '\uE607', '\uEC66', '올', '\uF140', '\uDFDB', '졅', '\uE975', '슔', '\uECD2', '\uEC26', '옣', '\uF15D', '\uDFC6', '접', '\uE978', '슐', '\uECD1', '\uEC27', '왢', '\uF141', '\uDFD3', '접', '\uE97E', '슁', '\uECC8', '\uEC3F', '왢', '\uF157', '\uDFD7', '졕', '\uE978', '슜', '\uEC81', '\uEC26', '옣', '\uF10F', '\uDFD6', '졕', '\uE977', '싕', '\uECD5', '\uEC27', '올', '\uF141', '\uDFD3', '졲', '咇', '咕', '咂', '浒', '竐', '寡', '瀞', '幕', '庿', '璯', '䏏', '洖', '竆', '寻', '灑', '幑', '庯', '璣', '䏁', '浔', '竺', '恇', '怂', '恁', '姘', '丛', '漽', '䓘', '檑', '橯', '䁧', '眘', '妘', '且', '漠', '䓅', '櫅', '橢', '䁣', '眛', '妙', '乕', '漼', '䓐', '櫅', '橤', '䁲', '眂', '妁', '乕', '漹', '䓒', '檄', '橼', '䀦', '真', '妙', '丛', '漼', '䓐', '檦', '鹤', '鹮', '鹣', '뫠', '钣', '鑍', '빈', '褽', 'ꞛ', '뀳', '鄖', '뫳', '钶', '䣜', '䣔', '䣔', '焈', '暔', '䞠', '汹', '䈛', '䋰', '棼', '往', '橂', '樂', '橋', '恴', '䨲', '紕', '叓', '䐂', '攸', '仒', '惀', '恺', '䩷', '紝', '厚', '䐈', '攲', '五', '悙', '恭', '䩢', '紋', '厁', '䐜', '收', '五', '悝', '怹', '䩸', '絎', '压', '䐕', '攳', '仚', '悩', '䈎', '䈌', '䈄', '篤', '汧', 'ﳌ', 'ﳉ', 'ﳇ', '씀', '틎', '\uF3A2', '\uD833', '\uF667', '澠', '澦', '澬', '磫', '噿', '䇻', '惇', '䬢', '救', '怺', '怴', '怷', '䁛', '睰', '姤', '丨', '潃', '䒭', '櫱', '樃', '䀏', '眶', '姹', '乽', '潀', '䒕', '䃵', '䃺', '䃻', '䨹', '䫗', '惖', '執', '礹', '滵', '供', '搮', '䨪', '䪏', '惏', '埴', '礹', '滷', '供', '匛', '卆', '匔', '妳', '奝', '獴', '䑊', '檛', '絒', '尮', '瞈', '姑', '夤', '獺', '䑅', '櫅', '絏', '尮', '瞉', '姜', '夢', '猳', '䑂', '櫛', '経', '屼', '矍', '姊', '夹', '獺', '䑊', '檚', '絒', '尮', '矃', '姗', '夿', '猳', '䑃', '櫋', '絅', '屡', '瞄', '姏', '奰', '献', '䑙', '櫃', '絈', '屼', '瞙', '姊', '夾', '猵', '䑔', '檊', '経', '屽', '瞌', '姛', '失', '献', '䑖', '櫮' };
      char[] key = new char[8];
      key[4] = '༕';
      key[5] = '⸲';
      key[2] = 'ઢ';
      key[3] = '⓶';
      key[0] = '⁁';
      key[1] = 'ੋ';
      key[6] = '㦱';
      key[7] = 'ᜬ';
      stringCache = new string[16];
      stringKey = key;
    }

    /// <summary>
    /// Starts with an empty table cache; no TableIndex is loaded until GetTableIndex first asks for
    /// a type id.
    /// </summary>
    public IndexManager(NinjaDbPro database)
    {
      this.context = new ႥႨ.IndexContext();
      List<TableIndex> tables = new List<TableIndex>();
      this.context.ct = tables;
      NinjaDbPro current = database;
      this.context.Ⴅ = current;
    }

    /// <summary>
    /// Only reaches tables already cached in ct; tables that have not been loaded yet are left as
    /// they are.
    /// </summary>
    public void ClearAllLazyValues()
    {
      foreach (TableIndex table in this.context.ct)
      {
        foreach (IIndex index in table.Indexes)
          index.ClearLazyLoadedValues();
      }
    }

    public void ClearLazyValues<T>(string indexName) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      current.ClearLazyLoadedValues();
    }

    /// <summary>
    /// Deletes the stored TableIndex whose id is the type id, then drops the whole in-memory cache
    /// for every type. The next access reloads from the database, and GetTableIndex starts an empty
    /// table if nothing is found.
    /// </summary>
    public void DeleteTable(Type type)
    {
      int typeId = this.context.Ⴅ.GetTypeId(type);
      this.context.Ⴅ.Delete<TableIndex>((long) typeId);
      this.ClearTables();
    }

    public List<long> GetPrimaryKeysDescending<T>(string indexName) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      return current.GetAllPrimaryKeysDescending();
    }

    /// <summary>
    /// The error message is built before the lookup from the type name and index name. The lookup
    /// resolves the type id, loads the table if needed and takes the first index whose name matches
    /// exactly (case-sensitive). When no index matches, it throws NinjaDbProException.
    /// </summary>
    private IIndex GetIndex<T>(string indexName) where T : class, new()
    {
      Type type = typeof (T);
      string message = string.Format(Table.DecodeString(typeof (NinjaDbPro.ႰႼႷ), 26171406, 2), (object) type.Name, (object) indexName);
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      IIndex index = table.Indexes.FirstOrDefault<IIndex>(i => i.IndexName == indexName);
      if (index == null)
        throw new NinjaDbProException(message, new object[0]);
      return index;
    }

    public List<long> GetPrimaryKeys<T>(string indexName) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      return current.GetAllPrimaryKeys();
    }

    /// <summary>
    /// The cast needs both T and TValue to match the stored index exactly. For example, an index
    /// created as SingleIndex&lt;T, int&gt; and queried with TValue long fails the as-cast and
    /// throws.
    /// </summary>
    public List<SingleIndexRecord<T, TValue>> QuerySingleIndex<T, TValue>(string indexName) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      BaseSingleIndex<T, TValue> baseSingleIndex = current as BaseSingleIndex<T, TValue>;
      if (baseSingleIndex == null)
        throw new NinjaDbProException(DefaultValueAttribute.ResolveString(1181088900, null, 5) + indexName + EntryInfo.DecodeName(13, null, 2, 325549746), new object[0]);
      return baseSingleIndex.Query();
    }

    /// <summary>
    /// Fails with an exception when the named index exists but is a single-property index rather
    /// than a BaseCompositeIndex&lt;T&gt;.
    /// </summary>
    public List<CompositeIndexRecord<T>> QueryCompositeIndex<T>(string indexName) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      BaseCompositeIndex<T> baseCompositeIndex = current as BaseCompositeIndex<T>;
      if (baseCompositeIndex == null)
        throw new NinjaDbProException(DefaultValueAttribute.ResolveString(1181088899, null, 2) + indexName + Field.DecodeFieldValue(989636179, 2, 11L), new object[0]);
      return baseCompositeIndex.Query();
    }

    public List<SingleIndexRecord<T, TValue>> QuerySingleIndexExact<T, TValue>(string indexName, TValue value) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      BaseSingleIndex<T, TValue> baseSingleIndex = current as BaseSingleIndex<T, TValue>;
      if (baseSingleIndex == null)
        throw new NinjaDbProException(DefaultValueAttribute.ResolveString(1181088905, null, 8) + indexName + CaptionAttribute.DecodeCaption(14L, null, 8, 923122465), new object[0]);
      return baseSingleIndex.GetIndexRecordExactMatch(value);
    }

    public List<CompositeIndexRecord<T>> QueryCompositeIndexExact<T>(string indexName, List<object> values) where T : class, new()
    {
      IIndex current = this.GetIndex<T>(indexName);
      BaseCompositeIndex<T> baseCompositeIndex = current as BaseCompositeIndex<T>;
      if (baseCompositeIndex == null)
        throw new NinjaDbProException(DefaultValueAttribute.ResolveString(1181088897, null, 0) + indexName + DefaultValueAttribute.ResolveString(1181088905, null, 1), new object[0]);
      return baseCompositeIndex.GetIndexRecordExactMatch(values);
    }

    /// <summary>
    /// Returns silently when no index has this name. Removing the last index deletes the stored
    /// TableIndex, although the now-empty object stays in the cache; otherwise the table is saved
    /// straight away. For that reason the dirty flag is cleared here.
    /// </summary>
    public void RemoveIndex(Type type, string indexName)
    {
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      IIndex index = table.Indexes.FirstOrDefault<IIndex>(i => i.IndexName == indexName);
      if (index == null)
        return;
      table.Indexes.Remove(index);
      table.IsDirty = false;
      if (table.Indexes.Count == 0)
      {
        this.context.Ⴅ.Delete<TableIndex>(table);
      }
      else
      {
        this.context.Ⴅ.Save<TableIndex>(table);
      }
    }

    /// <summary>
    /// GetIndex runs first, so a missing index throws before any records are loaded. Each record's
    /// primary key is read by reflection and widened with Convert.ToInt64; for example, an int key
    /// of 7 becomes 7L. An index that is neither ISingleIndex nor ICompositeIndex is cleared and
    /// stays empty.
    /// </summary>
    public void RebuildIndex<T>(string indexName) where T : class, new()
    {
      IIndex index = this.GetIndex<T>(indexName);
      Type type = typeof (T);
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      PropertyInfo keyProperty = NinjaDbPro.GetPrimaryKeyProperty(type) as PropertyInfo;
      List<T> records = this.context.Ⴅ.LoadAll<T>() as List<T>;
      index.Clear();
      ISingleIndex singleIndex = index as ISingleIndex;
      ICompositeIndex compositeIndex = index as ICompositeIndex;
      foreach (T record in records)
      {
        long primaryKey = Convert.ToInt64(keyProperty.GetValue((object) record, (object[]) null));
        if (singleIndex != null)
          this.InsertSingle(singleIndex, type, (object) record, primaryKey);
        else if (compositeIndex != null)
          this.InsertComposite(compositeIndex, type, (object) record, primaryKey);
      }
      // Marking the table dirty makes SaveIfDirty save it immediately and then clear the flag.
      table.IsDirty = true;
      this.SaveIfDirty(typeId);
    }

    /// <summary>
    /// Every index is cleared before any record is inserted, so each index receives each record
    /// exactly once. Records form the outer loop and indexes the inner loop. With no indexes, the
    /// records are still loaded and the table is still saved.
    /// </summary>
    public void RebuildAllIndexes<T>() where T : class, new()
    {
      Type type = typeof (T);
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      PropertyInfo keyProperty = NinjaDbPro.GetPrimaryKeyProperty(type) as PropertyInfo;
      List<T> records = this.context.Ⴅ.LoadAll<T>() as List<T>;
      foreach (IIndex index in table.Indexes)
        index.Clear();
      foreach (T record in records)
      {
        long primaryKey = Convert.ToInt64(keyProperty.GetValue((object) record, (object[]) null));
        foreach (IIndex index in table.Indexes)
        {
          ISingleIndex singleIndex = index as ISingleIndex;
          ICompositeIndex compositeIndex = index as ICompositeIndex;
          if (singleIndex != null)
            this.InsertSingle(singleIndex, type, (object) record, primaryKey);
          else if (compositeIndex != null)
            this.InsertComposite(compositeIndex, type, (object) record, primaryKey);
        }
      }
      table.IsDirty = true;
      this.SaveIfDirty(typeId);
    }

    /// <summary>
    /// The checks run in this order: empty name, a duplicate name within this type's table, then
    /// existence of the property. Only after all of them pass is the index changed and added, so a
    /// failed check leaves the table untouched. Records that are already stored are not inserted
    /// here; RebuildIndex&lt;T&gt; fills the index from them.
    /// </summary>
    public void AddSingleIndex<T, TValue>(BaseSingleIndex<T, TValue> index) where T : class, new()
    {
      Type type = typeof (T);
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      if (string.IsNullOrEmpty(index.IndexName))
        throw new NinjaDbProException(Table.DecodeString(typeof (EncodingFormat), 26171410, 1), new object[0]);
      if (table.Indexes.Any<IIndex>(i => i.IndexName == index.IndexName))
        throw new NinjaDbProException(string.Format(IndexManager.DecodeString(4, 13, 1792405161), (object) index.IndexName, (object) type.Name), new object[0]);
      this.ValidateProperties((IIndex) index, type, (IEnumerable<string>) new string[1]
      {
        index.PropertyName
      });
      index.ClassName = type.Name;
      index.DatabaseReference = this.context.Ⴅ;
      table.Indexes.Add((IIndex) index);
      table.IsDirty = false;
      // When this is the table's first index, the save is wrapped in Ⴜ(true) and Ⴜ(false);
      // otherwise the table is saved plainly.
      if (table.Indexes.Count == 1)
      {
        this.context.Ⴅ.Ⴜ(true);
        this.context.Ⴅ.Save<TableIndex>(table);
        this.context.Ⴅ.Ⴜ(false);
      }
      else
      {
        this.context.Ⴅ.Save<TableIndex>(table);
      }
    }

    /// <summary>
    /// Builds a SingleIndex from the arguments and hands it to AddSingleIndex, so the same
    /// validation and save rules apply.
    /// </summary>
    public void CreateSingleIndex<T, TValue>(string indexName, string propertyName, IndexStyle style) where T : class, new()
    {
      SingleIndex<T, TValue> current = new SingleIndex<T, TValue>();
      current.IndexName = indexName;
      current.PropertyName = propertyName;
      current.Style = style;
      this.AddSingleIndex<T, TValue>(current);
    }

    /// <summary>
    /// Same flow as AddSingleIndex, except that every name in index.Properties is validated. An
    /// empty property list passes validation.
    /// </summary>
    public void AddCompositeIndex<T>(BaseCompositeIndex<T> index) where T : class, new()
    {
      Type type = typeof (T);
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      if (string.IsNullOrEmpty(index.IndexName))
        throw new NinjaDbProException(Table.DecodeString(typeof (NinjaDbPro.ႰႼႭ), 26171411, 0), new object[0]);
      if (table.Indexes.Any<IIndex>(i => i.IndexName == index.IndexName))
        throw new NinjaDbProException(string.Format(IndexManager.DecodeString(4, 27, 1792405161), (object) index.IndexName, (object) type.Name), new object[0]);
      this.ValidateProperties((IIndex) index, type, (IEnumerable<string>) index.Properties);
      index.ClassName = type.Name;
      index.DatabaseReference = this.context.Ⴅ;
      table.Indexes.Add((IIndex) index);
      table.IsDirty = false;
      if (table.Indexes.Count == 1)
      {
        this.context.Ⴅ.Ⴜ(true);
        this.context.Ⴅ.Save<TableIndex>(table);
        this.context.Ⴅ.Ⴜ(false);
      }
      else
      {
        this.context.Ⴅ.Save<TableIndex>(table);
      }
    }

    public void CreateCompositeIndex<T>(string indexName, List<string> properties, IndexStyle style) where T : class, new()
    {
      CompositeIndex<T> current = new CompositeIndex<T>();
      current.IndexName = indexName;
      current.Properties = properties;
      current.Style = style;
      this.AddCompositeIndex<T>(current);
    }

    /// <summary>
    /// For each name, a null or empty value throws with the type and index names. A name not found
    /// among the type's cached properties (exact, case-sensitive match) throws with the property,
    /// type and index names.
    /// </summary>
    private void ValidateProperties(IIndex index, Type type, IEnumerable<string> propertyNames)
    {
      foreach (string propertyName in propertyNames)
      {
        if (string.IsNullOrEmpty(propertyName))
          throw new NinjaDbProException(string.Format(CaptionAttribute.DecodeCaption(4L, null, 6, 923122618), (object) type.Name, (object) index.IndexName), new object[0]);
        PropertyInfo property = this.GetProperty(type, propertyName);
        if (property == null)
          throw new NinjaDbProException(string.Format(Table.DecodeString(type, 26171455, 1), (object) propertyName, (object) type.Name, (object) index.IndexName), new object[0]);
      }
    }

    /// <summary>
    /// Unlike GetIndex, returns null rather than throwing when the name is not found.
    /// </summary>
    public IIndex FindIndexInTable(int typeId, string indexName)
    {
      TableIndex current = this.GetTableIndex(typeId);
      return current.Indexes.FirstOrDefault<IIndex>(i => i.IndexName == indexName);
    }

    /// <summary>
    /// Names come back in the table's list order; the table is loaded first if it is not cached.
    /// </summary>
    public List<string> GetIndexNames(int typeId)
    {
      List<IIndex> indexes = this.GetTableIndex(typeId).Indexes;
      return indexes.Select<IIndex, string>(i => i.IndexName).ToList<string>();
    }

    /// <summary>
    /// Checks the cache first. On a miss it loads by type id, and if nothing is stored it creates
    /// an empty TableIndex with that Id, which is not saved here. Either way the table is cached,
    /// and each of its indexes gets DatabaseReference set to this database.
    /// </summary>
    private TableIndex GetTableIndex(int typeId)
    {
      TableIndex table = this.context.ct.FirstOrDefault<TableIndex>(t => t.Id == typeId);
      if (table != null)
        return table;
      table = this.context.Ⴅ.Load<TableIndex>((long) typeId);
      if (table == null)
        table = new TableIndex()
        {
          Id = typeId
        };
      foreach (IIndex index in table.Indexes)
        index.DatabaseReference = this.context.Ⴅ;
      this.context.ct.Add(table);
      return table;
    }

    /// <summary>
    /// Removes the key from every index of the type. The table is neither marked dirty nor saved
    /// here.
    /// </summary>
    public void DeleteFromIndexes(int typeId, long primaryKey)
    {
      TableIndex current = this.GetTableIndex(typeId);
      foreach (IIndex index in current.Indexes)
        index.Delete(primaryKey);
    }

    /// <summary>
    /// The flag is cleared before Save, so a clean table costs only a cache lookup.
    /// </summary>
    public void SaveIfDirty(int typeId)
    {
      TableIndex current = this.GetTableIndex(typeId);
      if (!current.IsDirty)
        return;
      current.IsDirty = false;
      this.context.Ⴅ.Save<TableIndex>(current);
    }

    /// <summary>
    /// Searches the database's cached property list and returns null for an unknown name.
    /// </summary>
    private PropertyInfo GetProperty(Type type, string propertyName)
    {
      IEnumerable<PropertyInfo> properties = NinjaDbPro.GetCachedProperties(type) as IEnumerable<PropertyInfo>;
      return properties.FirstOrDefault<PropertyInfo>(p => p.Name == propertyName);
    }

    /// <summary>
    /// Assumes the property exists, as checked when the index was added; an unknown name would
    /// leave GetProperty returning null.
    /// </summary>
    private object GetPropertyValue(Type type, object record, string propertyName)
    {
      return this.GetProperty(type, propertyName).GetValue(record, (object[]) null);
    }

    /// <summary>
    /// ISingleIndex is tested before ICompositeIndex, so an index implementing both is treated as
    /// single.
    /// </summary>
    public void InsertIntoIndexes(Type type, object record, long primaryKey)
    {
      int typeId = this.context.Ⴅ.GetTypeId(type);
      TableIndex table = this.GetTableIndex(typeId);
      foreach (IIndex index in table.Indexes)
      {
        ISingleIndex singleIndex = index as ISingleIndex;
        if (singleIndex != null)
        {
          this.InsertSingle(singleIndex, type, record, primaryKey);
        }
        else
        {
          ICompositeIndex compositeIndex = index as ICompositeIndex;
          if (compositeIndex != null)
            this.InsertComposite(compositeIndex, type, record, primaryKey);
        }
      }
    }

    private void InsertSingle(ISingleIndex index, Type type, object record, long primaryKey)
    {
      object current = this.GetPropertyValue(type, record, index.PropertyName);
      index.Insert(primaryKey, current);
    }

    private void InsertComposite(ICompositeIndex index, Type type, object record, long primaryKey)
    {
      List<object> current = this.GetCompositeValues(index, type, record);
      index.Insert(primaryKey, current);
    }

    /// <summary>
    /// Takes the type id from the caller instead of resolving it from the type as InsertIntoIndexes
    /// does; the same single-before-composite order applies.
    /// </summary>
    public void UpdateIndexes(int typeId, Type type, object record, long primaryKey)
    {
      TableIndex table = this.GetTableIndex(typeId);
      foreach (IIndex index in table.Indexes)
      {
        ISingleIndex singleIndex = index as ISingleIndex;
        if (singleIndex != null)
        {
          this.UpdateSingle(singleIndex, type, record, primaryKey);
        }
        else
        {
          ICompositeIndex compositeIndex = index as ICompositeIndex;
          if (compositeIndex != null)
            this.UpdateComposite(compositeIndex, type, record, primaryKey);
        }
      }
    }

    private void UpdateSingle(ISingleIndex index, Type type, object record, long primaryKey)
    {
      object current = this.GetPropertyValue(type, record, index.PropertyName);
      index.Update(primaryKey, current);
    }

    private void UpdateComposite(ICompositeIndex index, Type type, object record, long primaryKey)
    {
      List<object> current = this.GetCompositeValues(index, type, record);
      index.Update(primaryKey, current);
    }

    /// <summary>
    /// Values follow the order of index.Properties. For example, properties ["LastName",
    /// "FirstName"] on a record yield [lastName, firstName].
    /// </summary>
    public List<object> GetCompositeValues(ICompositeIndex index, Type type, object record)
    {
      IEnumerable<string> properties = (IEnumerable<string>) index.Properties;
      return properties.Select<string, object>(name => this.GetPropertyValue(type, record, name)).ToList<object>();
    }

    /// <summary>
    /// Loops over a snapshot of the cached list and saves only the tables flagged dirty, clearing
    /// each flag before its save.
    /// </summary>
    public void SaveDirtyTables()
    {
      foreach (TableIndex table in this.context.ct.ToList<TableIndex>())
      {
        if (table.IsDirty)
        {
          table.IsDirty = false;
          this.context.Ⴅ.Save<TableIndex>(table);
        }
      }
    }

    /// <summary>
    /// Replaces the cache with a new list; dirty tables in the old list are not saved by this
    /// method.
    /// </summary>
    public void ClearTables()
    {
      this.context.ct = new List<TableIndex>();
    }

    /// <summary>
    /// A start position is derived from salt, a fixed constant and id, all combined by XOR. Two
    /// table entries give the cache slot, and a cached string is returned at once. Otherwise the
    /// first entry is a mask and the second, unmasked, is a header: length is its low 5 bits plus
    /// its bits from 64 up shifted right by one. For example, header 69 gives 5 + 32 = 37. When bit
    /// 32 is set, the next entry extends the length. Characters are read backwards and unmasked
    /// with the mask and a rotating key character, and the result is cached in its slot.
    /// </summary>
    internal static string DecodeString(int id, byte marker, int salt)
    {
      int position = salt ^ 1792405088 ^ id;
      char[] data = stringData;
      int slot = data[position + 2] ^ data[position];
      string cached = stringCache[slot];
      if (cached != null)
        return cached;
      StringBuilder builder = new StringBuilder();
      char mask = data[position];
      int header = data[position + 1] ^ mask;
      position += 3;
      int length = (header & 31) | ((header & 65472) >> 1);
      if ((header & 32) != 0)
        length = (length << 15) | (data[position++] ^ mask);
      int keyLength = stringKey.Length;
      for (int i = 1; i <= length; i++)
        builder.Append((char) (mask ^ data[position + length - i] ^ stringKey[(i + position + 17) % keyLength]));
      string result = builder.ToString();
      stringCache[slot] = result;
      return result;
    }

    internal sealed class IndexStore
    {
      internal Dictionary<string, CacheRecord> Tables;
      internal long Generation;
    }
  }
}
