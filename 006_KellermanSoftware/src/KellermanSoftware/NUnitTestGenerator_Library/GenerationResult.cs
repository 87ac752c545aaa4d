/*
 * Carries the outcome of one generation run: messages, each fixed at construction, and the paths
 * of written files. GenerationResult only appends, keeps items in the order they were added, and
 * performs no removal or duplicate check.
 */
using System.Collections.Generic;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// A message of a generation run
    /// </summary>
    public sealed class GenerationMessage
    {
        public GenerationMessage(MessageType type, string caption, string message)
        {
            Type = type;
            Caption = caption;
            Message = message;
        }

        public MessageType Type { get; private set; }

        public string Caption { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// What a generation run wrote and what it has to say
    /// </summary>
    public sealed class GenerationResult
    {
        /// <summary>
        /// Both lists are created with the object, so Messages and ResultFiles are never null, only
        /// possibly empty.
        /// </summary>
        private readonly List<GenerationMessage> _messages = new List<GenerationMessage>();
        private readonly List<string> _resultFiles = new List<string>();

        /// <summary>
        /// Returns the same list object as a sequence, so messages added later appear in any
        /// enumeration that starts afterwards.
        /// </summary>
        public IEnumerable<GenerationMessage> Messages
        {
            get { return _messages; }
        }

        public IEnumerable<string> ResultFiles
        {
            get { return _resultFiles; }
        }

        public void AddMessage(GenerationMessage message)
        {
            _messages.Add(message);
        }

        public void AddResultFile(string file)
        {
            _resultFiles.Add(file);
        }
    }
}
