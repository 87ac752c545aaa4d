using System;

namespace TortaliaSoftware.NetDataAccessLayer
{
    /// <summary>
    /// A IDispseable wrapper for a IDataHelper.  Allows you to put using() blocks around DataHelper.
    /// 
    /// Example: 
    ///  using (new OpenCloseWrapper(helper))
    ///  {
    ///      The helper connection is open here
    ///  }
    ///  
    /// The connection is closed when the using() block exits
    /// </summary>
    public class OpenCloseWrapper : IDisposable
    {
        private readonly IDataHelper _helper;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="helper">The DataHelper to wrap</param>
        public OpenCloseWrapper(IDataHelper helper)
        {
            _helper = helper;

            // Opens only when closed, so wrapping an already open helper does not reopen it.
            if (!_helper.IsConnectionOpen)
            {
                _helper.OpenConnection();
            }
        }

        /// <summary>
        /// Default contructor
        /// </summary>
        public OpenCloseWrapper()
        {
            // Without a helper one is taken from the session factory, with the same open check as
            // the other constructor.
            _helper = DataHelper.SessionFactory();
            if (!_helper.IsConnectionOpen)
            {
                _helper.OpenConnection();
            }
        }


        /// <summary>
        /// Performs application-defined tasks associated with disposing
        /// </summary>
        public void Dispose()
        {
            // Always closes, even if the connection was already open before this wrapper was
            // created.
            _helper.CloseConnection();
        }
    }
}
