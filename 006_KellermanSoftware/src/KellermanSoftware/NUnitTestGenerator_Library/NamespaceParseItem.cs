namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Hold parse information for a namespace we are in
    /// </summary>
    sealed class NamespaceParseItem
    {
        public string Namespace { get; private set; }

        /// <summary>
        /// Opened when the namespace starts and on each nested "{", closed on each "}" or End Namespace
        /// </summary>
        private int _unclosedNestedBlocksCount = 1;

        public bool IsClosed
        {
            get { return _unclosedNestedBlocksCount == 0; }
        }

        public NamespaceParseItem(string @namespace)
        {
            Namespace = @namespace;
        }

        public void OpenNestedBlock()
        {
            _unclosedNestedBlocksCount++;
        }

        public void CloseNestedBlock()
        {
            _unclosedNestedBlocksCount--;
        }
    }
}
