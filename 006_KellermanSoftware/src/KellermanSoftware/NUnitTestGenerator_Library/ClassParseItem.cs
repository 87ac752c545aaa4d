/*
 * Tracks one class while the parser walks its body. It pairs the class's ClassInfo with a
 * brace-depth counter that shows when the class's own closing brace has been reached.
 */
namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Hold generation information for a class we are parsing
    /// </summary>
    sealed class ClassParseItem
    {
        public ClassInfo ClassInfo { get; private set; }

        /// <summary>
        /// This is basically opened when we see a "{" and closed when we see a "}"
        /// Since this is a class we know that this is suppose to drop to zero at the end
        /// </summary>
        private int _unclosedNestedBlocksCount = 1;

        /// <summary>
        /// True only when every OpenNestedBlock has been matched by a close and one more close for
        /// the class itself. For example, open, close, close moves the count 1, 2, 1, 0.
        /// </summary>
        public bool IsClosed
        {
            get { return _unclosedNestedBlocksCount == 0; }
        }

        public ClassParseItem(ClassInfo classInfo)
        {
            ClassInfo = classInfo;
        }

        /// <summary>
        /// Methods create their own nested blocks, so this is for them
        /// </summary>
        public void OpenNestedBlock()
        {
            _unclosedNestedBlocksCount++;
        }

        /// <summary>
        /// Closes a nested block
        /// </summary>
        public void CloseNestedBlock()
        {
            _unclosedNestedBlocksCount--;
        }
    }
}
