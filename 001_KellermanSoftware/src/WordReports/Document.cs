using System;
using System.IO;

using KellermanSoftware.DocXWR;

namespace KellermanSoftware.WordReports
{
    /// <summary>
    /// A Microsoft Word .docx file (Office 2007 and above only)
    /// </summary>
    public class Document : IDisposable
    {
        #region Properties

        /// <summary>
        /// The author of the document
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// The title of the document
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The person who last saved the document
        /// </summary>
        public string LastSavedBy { get; set; }

        /// <summary>
        /// The subject of the document (optional)
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The datetime the document is created
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// The underlying document
        /// </summary>
        internal DocX WordDocument { get; private set; } 

        #endregion

        #region Private Members

        /// <summary>
        /// The optionally provided stream used to load this document
        /// </summary>
        private readonly Stream _sourceDocumentStream;
        #endregion

        #region Constructor

        /// <summary>
        /// Create a new Document
        /// </summary>
        /// <param name="sourceDocumentStream">The stream to load the document from</param>
        /// <param name="closeStreamOnDispose">Indicates if the stream should be closed on _Dispose_</param>
        internal Document(Stream sourceDocumentStream, bool closeStreamOnDispose)
        {
            // The stream is kept only when the caller hands over ownership; otherwise Dispose
            // leaves it open for the caller.
            if (closeStreamOnDispose)
            {
                _sourceDocumentStream = sourceDocumentStream;
            }

            //Load the DocX object from the stream
            WordDocument = DocX.Load(sourceDocumentStream);
            // CreatedTime defaults to the time of loading and can be overwritten before
            // SetProperties writes it.
            CreatedTime = DateTime.Now;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Set the properties of the document
        /// </summary>
        internal void SetProperties()
        {
            // Empty metadata values are skipped, so properties already in the template stay as
            // they are.
            if (!string.IsNullOrEmpty(Author))
            {
                WordDocument.AddCoreProperty("creator", Author);
            }

            if (!string.IsNullOrEmpty(Title))
            {
                WordDocument.AddCoreProperty("title", Title);
            }

            if (!string.IsNullOrEmpty(LastSavedBy))
            {
                WordDocument.AddCoreProperty("lastModifiedBy", LastSavedBy);
            }

            if (!string.IsNullOrEmpty(Subject))
            {
                WordDocument.AddCoreProperty("subject", Subject);
            }

            // The created time is written in UTC ISO 8601 form with a trailing Z, e.g. 2:30 PM
            // local time at UTC+2 is written with an hour of 12 followed by Z.
            WordDocument.AddCoreProperty("created", CreatedTime.ToUniversalTime().ToString("s") + "Z");
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // The DocX object is disposed before the source stream it was loaded from is closed.
            WordDocument.Dispose();

            if (_sourceDocumentStream != null)
            {
                _sourceDocumentStream.Close();
            }
        } 
        #endregion
    }
}
