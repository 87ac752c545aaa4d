/*
 * Enumerates six submit actions, from None through Insert to Delete.
 */
namespace IQToolkit
{
    public enum SubmitAction
    {
        None,
        Update,
        PossibleUpdate,
        Insert,
        InsertOrUpdate,
        Delete
    }
}
