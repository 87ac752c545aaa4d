namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates a friendly name for the property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute
    {
        /// <summary>
        /// Set once in the constructor; null is accepted.
        /// </summary>
        private readonly string _caption;

        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.Constraint.CaptionAttribute class.
        /// </summary>
        /// <param name="value">Friendly caption name</param>
        public CaptionAttribute(string value)
        {
            this._caption = value;
        }

        /// <summary>
        /// Friendly caption name
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }
        }
    }
}
