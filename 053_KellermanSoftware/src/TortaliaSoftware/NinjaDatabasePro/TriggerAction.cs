/*
 * Five trigger points: before and after insert, before and after update, and after delete.
 */
namespace TortaliaSoftware.NinjaDatabasePro
{
  public enum TriggerAction
  {
    BeforeInsert,
    AfterInsert,
    BeforeUpdate,
    AfterUpdate,
    AfterDelete,
  }
}
