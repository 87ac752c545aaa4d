/*
 * Keeps every added locator in one list plus three lookups grouped by the locator's source kind:
 * by primary key, as a list, and by a composite key equal to the primary key plus the index value.
 * Add2 and Remove3 update all four structures together, and Clear empties them all. Any other
 * change to them would let the lookups drift apart. The Find methods and GetByIndexValue read only
 * the lookups and return null or an empty list when a kind or key is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.IndexManagement
{
  internal sealed class RecordIndex
  {
    private readonly List<RecordLocator> locators;
    /// <summary>
    /// Maps each kind to a primary-key lookup. A second Add2 with the same kind and key replaces
    /// the earlier entry here, while locators and byKind keep both.
    /// </summary>
    private readonly Dictionary<BlockKind, Dictionary<long, RecordLocator>> byKindAndKey;
    /// <summary>
    /// Holds every added locator of a kind in insertion order, duplicates included. FirstFrom scans
    /// this list.
    /// </summary>
    private readonly Dictionary<BlockKind, List<RecordLocator>> byKind;
    /// <summary>
    /// Its entries map each kind to a dictionary keyed by primary key plus index value. The
    /// constructor assigns entries, which Clear, Add2, Remove3 and FindComposite all rely on.
    /// </summary>
    private ValidationMessageBuilder.LookupCache compositeLookup;

    [System.Runtime.CompilerServices.SpecialName]
    public IEnumerable<RecordLocator> GetEntries()
    {
      return (IEnumerable<RecordLocator>) this.locators;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int GetCount()
    {
      return this.locators.Count;
    }

    public void Clear()
    {
      this.locators.Clear();
      this.byKindAndKey.Clear();
      this.byKind.Clear();
      this.compositeLookup.entries.Clear();
    }

    public void Add2(RecordLocator locator)
    {
      this.locators.Add(locator);
      // The first locator of a kind creates that kind's inner dictionary; later ones write into
      // it, replacing any locator with the same key.
      if (this.byKindAndKey.ContainsKey(locator.GetSource()))
        this.byKindAndKey[locator.GetSource()][locator.GetPrimaryKey()] = locator;
      else
        this.byKindAndKey.Add(locator.GetSource(), new Dictionary<long, RecordLocator>()
        {
          {
            locator.GetPrimaryKey(),
            locator
          }
        });
      if (this.byKind.ContainsKey(locator.GetSource()))
        this.byKind[locator.GetSource()].Add(locator);
      else
        this.byKind.Add(locator.GetSource(), new List<RecordLocator>()
        {
          locator
        });
      if (!this.compositeLookup.entries.ContainsKey(locator.GetSource()))
      {
        // Composite key example: primary key 10 with index value 5 gives 15, the same as key 12
        // with value 3, so the later of those two replaces the other. The sum can wrap on
        // overflow.
        this.compositeLookup.entries.Add(locator.GetSource(), new Dictionary<long, RecordLocator>()
        {
          {
            locator.GetPrimaryKey() + locator.GetIndexValue(),
            locator
          }
        });
      }
      else
      {
        this.compositeLookup.entries[locator.GetSource()][locator.GetPrimaryKey() + locator.GetIndexValue()] = locator;
      }
    }

    public void Remove3(RecordLocator locator)
    {
      // List.Remove takes out only the first item equal to this locator.
      this.locators.Remove(locator);
      if (this.byKindAndKey.ContainsKey(locator.GetSource()))
        this.byKindAndKey[locator.GetSource()].Remove(locator.GetPrimaryKey());
      if (this.byKind.ContainsKey(locator.GetSource()))
        this.byKind[locator.GetSource()].Remove(locator);
      if (!this.compositeLookup.entries.ContainsKey(locator.GetSource()))
        return;
      this.compositeLookup.entries[locator.GetSource()].Remove(locator.GetPrimaryKey() + locator.GetIndexValue());
    }

    /// <summary>
    /// Returns a new list, so callers may change it freely. It holds one locator per distinct
    /// primary key of the kind, not every added locator, and is empty for an unknown kind.
    /// </summary>
    public List<RecordLocator> GetByIndexValue(BlockKind kind)
    {
      List<RecordLocator> list = new List<RecordLocator>();
      if (this.byKindAndKey.ContainsKey(kind))
        list.AddRange((IEnumerable<RecordLocator>) this.byKindAndKey[kind].Values);
      return list;
    }

    public RecordLocator FindByKey(BlockKind kind, long primaryKey)
    {
      if (this.byKindAndKey.ContainsKey(kind) && this.byKindAndKey[kind].ContainsKey(primaryKey))
        return this.byKindAndKey[kind][primaryKey];
      else
        return (RecordLocator) null;
    }

    public RecordLocator FindComposite(BlockKind kind, long compositeKey)
    {
      if (this.compositeLookup.entries.ContainsKey(kind) && this.compositeLookup.entries[kind].ContainsKey(compositeKey))
        return this.compositeLookup.entries[kind][compositeKey];
      else
        return (RecordLocator) null;
    }

    /// <summary>
    /// Filters to index values at or above the minimum, sorts ascending, and takes the first. For
    /// example, values 4, 9, 7 with minimum 5 give the 7. OrderBy is stable, so ties keep insertion
    /// order. Null means the kind is absent or nothing qualifies.
    /// </summary>
    public RecordLocator FirstFrom(BlockKind kind, long minIndexValue)
    {
      if (!this.byKind.ContainsKey(kind))
        return (RecordLocator) null;
      else
        return this.byKind[kind].Where<RecordLocator>((Func<RecordLocator, bool>) (locator => locator.GetIndexValue() >= minIndexValue)).OrderBy<RecordLocator, long>((Func<RecordLocator, long>) (locator => locator.GetIndexValue())).FirstOrDefault<RecordLocator>();
    }

    public RecordIndex()
    {
      this.compositeLookup = new ValidationMessageBuilder.LookupCache();
      this.locators = new List<RecordLocator>();
      this.byKindAndKey = new Dictionary<BlockKind, Dictionary<long, RecordLocator>>();
      this.byKind = new Dictionary<BlockKind, List<RecordLocator>>();
      Dictionary<BlockKind, Dictionary<long, RecordLocator>> dictionary = new Dictionary<BlockKind, Dictionary<long, RecordLocator>>();
      this.compositeLookup.entries = dictionary;
    }

    internal sealed class Placement
    {
      internal int Slot;
      internal int Rank;
      internal long Offset;
    }

    internal sealed class Stamp
    {
      internal long Key;
      internal DateTime Created;
    }
  }
}
