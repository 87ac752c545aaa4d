/*
 * Describes one column's numeric layout: precision, scale and offset live in a
 * DisableAutoAttribute.AutoState object as Index, Length and Offset, while minimum, maximum and
 * step are plain fields. The constructor fills all six in order. After that, only offset and step
 * can change, because the other setters are private.
 */
namespace Caching.Internal {
    using TortaliaSoftware.NinjaDatabasePro;
    using System;

    internal sealed class ColumnLayout
    {
        private long minimum;
        private long maximum;
        private long step;
        /// <summary>
        /// Holds precision, scale and offset; each ColumnLayout gets its own AutoState instance.
        /// </summary>
        private DisableAutoAttribute.AutoState state = new DisableAutoAttribute.AutoState();

        /// <summary>
        /// Offset and step default to zero when omitted.
        /// </summary>
        public ColumnLayout(int precision, int scale, long minimum, long maximum, long offset = 0L, long step = 0L)
        {
            this.SetPrecision(precision);
            this.SetScale(scale);
            this.SetMinimum(minimum);
            this.SetMaximum(maximum);
            this.SetOffset(offset);
            this.SetStep(step);
        }

        public int GetPrecision()
        {
            return this.state.Index;
        }

        private void SetPrecision(int value)
        {
            this.state.Index = value;
        }

        public int GetScale()
        {
            return this.state.Length;
        }

        private void SetScale(int value)
        {
            this.state.Length = value;
        }

        public long GetMinimum()
        {
            return this.minimum;
        }

        private void SetMinimum(long value)
        {
            this.minimum = value;
        }

        public long GetMaximum()
        {
            return this.maximum;
        }

        private void SetMaximum(long value)
        {
            this.maximum = value;
        }

        public long GetOffset()
        {
            return this.state.Offset;
        }

        /// <summary>
        /// Public, unlike the precision, scale, minimum and maximum setters, so the offset can be
        /// moved after construction.
        /// </summary>
        public void SetOffset(long value)
        {
            this.state.Offset = value;
        }

        public long GetStep()
        {
            return this.step;
        }

        public void SetStep(long value)
        {
            this.step = value;
        }
    }
}
