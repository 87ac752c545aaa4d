/*
 * Pairs a column layout with a long value. The layout is set once at construction, while the
 * value, kept in the Marker of the state field, can be changed later, as RecordIndex does in
 * Assign and Shift.
 */
namespace Caching.Internal
{
    using TortaliaSoftware.NinjaDatabasePro.Constraint;
    using System.Runtime.CompilerServices;

    internal sealed class Slot
    {
        private ColumnLayout address;
        internal static char[] Delimiters;

        // Methods
        public Slot(ColumnLayout layout, long value)
        {
            this.SetAddress(layout);
            this.SetValue(value);
        }

        [SpecialName]
        public long GetValue()
        {
            // The value lives in state.Marker rather than in a field of its own, so reads and
            // writes both go through state.
            return this.state.Marker;
        }

        [SpecialName]
        public ColumnLayout GetAddress()
        {
            return this.address;
        }

        [SpecialName]
        private void SetAddress(ColumnLayout layout)
        {
            this.address = layout;
        }

        [SpecialName]
        public void SetValue(long value)
        {
            this.state.Marker = value;
        }

        // Fields
        private NotNullAttribute.NotNullState state;
    }
}
