namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    ///     An index over a single property
    /// </summary>
    public interface ISingleIndex : IIndex
    {
        /// <summary>
        /// The one property whose value is indexed.
        /// </summary>
        string PropertyName { get; set; }

        void Insert(long primaryKey, object indexValue);

        void Update(long primaryKey, object indexValue);
    }
}
