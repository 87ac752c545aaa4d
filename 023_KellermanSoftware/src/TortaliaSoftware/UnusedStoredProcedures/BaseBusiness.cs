/*
 * Holds a single dirty flag that callers set and clear themselves.
 */
namespace TortaliaSoftware.UnusedStoredProcedures
{
    public class BaseBusiness
    {
        private bool _isDirty;

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }
    }
}
