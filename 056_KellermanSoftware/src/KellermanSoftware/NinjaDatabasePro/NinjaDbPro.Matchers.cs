/*
 * Remaps row references through a lookup table and supplies small predicate classes that carry
 * captured values into match methods. SwapEntries reads a link made of two table ids and two row
 * ids, either from the stream or from the owner's current item. It replaces any row found in the
 * writer's Index map (table id, then old row, to new row), writing back in place on the stream or
 * through the index entry and the item. The filters compare slots, nodes, names or entries with
 * their public fields. DeleteFilter and RangeFilter pair precision with minimum and scale with
 * maximum, the same pairing SwapEntries uses for first and second table and row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Caching.Internal;

namespace KellermanSoftware.NinjaDatabasePro
{
  public sealed partial class NinjaDbPro : IDisposable
  {
    private sealed partial class CompactWriter
    {
      public bool SwapEntries(IStorageStream stream)
      {
        // With no current item the four values are read from the stream in order, two tables then
        // two rows, leaving the position at the end of the entry, which the seeks below depend on.
        // Otherwise they come from the item's precision, scale, minimum and maximum.
        int firstTable = Context.owner.currentItem == null ? NinjaDbPro.ReadInt(stream) : Context.owner.currentItem.GetPrecision();
        int secondTable = Context.owner.currentItem == null ? NinjaDbPro.ReadInt(stream) : Context.owner.currentItem.GetScale();
        long firstRow = Context.owner.currentItem == null ? NinjaDbPro.ReadLong(stream) : Context.owner.currentItem.GetMinimum();
        long secondRow = Context.owner.currentItem == null ? NinjaDbPro.ReadLong(stream) : Context.owner.currentItem.GetMaximum();

        // Both map levels must hold the key, so a table or row absent from Index stays unchanged.
        // Example: with Index[3] = {10 → 4} and entry (3, 5, 10, 20), the first row becomes 4 and
        // the second stays 20 unless Index[5] holds 20.
        if (Index.ContainsKey(firstTable) && Index[firstTable].ContainsKey(firstRow))
        {
          long newFirstRow = Index[firstTable][firstRow];
          if (Context.owner.currentItem == null)
          {
            // Steps back over both row values so the new first row overwrites the old first row,
            // then returns to the end of the entry.
            stream.Seek(-16, System.IO.SeekOrigin.Current);
            NinjaDbPro.WriteLong(stream, newFirstRow);
            stream.Seek(8, System.IO.SeekOrigin.Current);
          }
          else
          {
            // When the item has no index entry position, only the in-memory item is updated.
            long? position = Context.indexReader.ReadIndexEntry(Context.owner.currentItem);
            if (position.HasValue)
            {
              // The flag true marks the first row; the second-row branch passes false.
              Context.owner.WriteIdentityAt(position.Value, newFirstRow, true);
            }
            Context.owner.currentItem.SetOffset(newFirstRow);
          }
        }

        if (Index.ContainsKey(secondTable) && Index[secondTable].ContainsKey(secondRow))
        {
          long newSecondRow = Index[secondTable][secondRow];
          if (Context.owner.currentItem == null)
          {
            // In both branches the position is back at the end of the entry here, so stepping back
            // 8 bytes lands on the second row.
            stream.Seek(-8, System.IO.SeekOrigin.Current);
            NinjaDbPro.WriteLong(stream, newSecondRow);
          }
          else
          {
            long? position = Context.indexReader.ReadIndexEntry(Context.owner.currentItem);
            if (position.HasValue)
            {
              Context.owner.WriteIdentityAt(position.Value, newSecondRow, false);
            }
            Context.owner.currentItem.SetStep(newSecondRow);
          }
        }

        // Returns true whether or not any row was remapped.
        return true;
      }
    }

    private sealed class DeleteFilter
    {
      public int Group;
      public long Key;

      public bool MatchesFirstKey(Slot slot)
      {
        // First key means precision plus minimum, the first table and row as SwapEntries reads
        // them.
        return slot.GetAddress().GetPrecision() == Group && slot.GetAddress().GetMinimum() == Key;
      }

      public bool MatchesSecondKey(Slot slot)
      {
        return slot.GetAddress().GetScale() == Group && slot.GetAddress().GetMaximum() == Key;
      }
    }

    private sealed class IdFilter
    {
      public int Id;

      public bool ContainsId(List<int> ids)
      {
        // Linear search of the list.
        return ids.Contains(Id);
      }
    }

    private sealed class PropertyMatch
    {
      public KeyValuePair<PropertyInfo, Relationship> Relation;

      public bool MatchesPropertyType(ObjectNode node)
      {
        Type nodeType = node.GetNodeType();
        KeyValuePair<PropertyInfo, Relationship> relation = Relation;
        // Exact type equality, so a node whose type is a subclass or implementation of the
        // property type does not match.
        return nodeType == relation.Key.PropertyType;
      }
    }

    private sealed class FieldMatch
    {
      public KeyValuePair<FieldInfo, Relationship> Relation;

      public bool MatchesFieldType(ObjectNode node)
      {
        return node.GetNodeType() == Relation.Key.FieldType;
      }
    }

    private sealed class PropertyNameFilter
    {
      public PropertyInfo Property;

      public bool MatchesPropertyName(string[] parts)
      {
        // parts must have at least two elements; element 1 is compared with the member name by
        // ordinal, case-sensitive string equality.
        return parts[1] == Property.Name;
      }
    }

    private sealed class FieldNameFilter
    {
      public FieldInfo Field;

      public bool MatchesFieldName(string[] parts)
      {
        return parts[1] == Field.Name;
      }
    }

    private sealed class EntityFilter<T> where T : class, new()
    {
      public Engine Column;

      public bool MatchesColumn(Engine entry)
      {
        // Both operands are typed object, so == compares references and a boxed value matches only
        // the very same instance.
        return entry.ObjectType == Column.ColumnType && entry.Value == Column.Key;
      }
    }

    private sealed class ObjectValueFilter<T> where T : class, new()
    {
      public EntityFilter<T> Filter;
      public object Value;

      public bool MatchesValue(Engine entry)
      {
        return entry.Value == Value;
      }
    }

    private sealed class ExactValueFilter<T> where T : class, new()
    {
      public EntityFilter<T> Filter;
      public object Value;

      public bool MatchesExactValue(Engine entry)
      {
        return entry.Value == Value;
      }
    }

    private sealed class RangeFilter<T> where T : class, new()
    {
      public EntityFilter<T> Filter;
      public Engine StartEntry;
      public Engine EndEntry;
      public int ReferenceId;
      public int SecondaryId;

      public bool MatchesUpperRange(ColumnLayout layout)
      {
        // Both range checks require the same two ids; the upper one compares the maximum with
        // EndEntry.RowId, the lower one the minimum with StartEntry.RowId.
        return layout.GetPrecision() == ReferenceId && layout.GetScale() == SecondaryId && layout.GetMaximum() == EndEntry.RowId;
      }

      public bool MatchesLowerRange(ColumnLayout layout)
      {
        return layout.GetPrecision() == ReferenceId && layout.GetScale() == SecondaryId && layout.GetMinimum() == StartEntry.RowId;
      }
    }
  }
}
