/*
 * Holds two counters for a batch of email validations and turns them into a whole-number
 * completion percentage.
 */
#region Using


#endregion

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// Used to report progress for a validation
    /// </summary>
    public class ProgressEventArgs
    {

        #region Private Variables

        private int _totalEmailsToProcess;
        private int _emailsProcessed;

        #endregion


        /// <summary>
        /// The total number of email addresses that will be processed
        /// </summary>
        public int TotalEmailsToProcess
        {
            get { return _totalEmailsToProcess; }
            set { _totalEmailsToProcess = value; }
        }

        /// <summary>
        /// The total number of email processes
        /// </summary>
        public int EmailsProcessed
        {
            get { return _emailsProcessed; }
            set { _emailsProcessed = value; }
        }

        /// <summary>
        /// The percentage completed.  When the email processed equal the total, return 100.  Otherwise 99.
        /// </summary>
        public int ProgressPercentage
        {

            get
            {
                // An empty batch reports 0 instead of dividing by zero.
                if (_totalEmailsToProcess == 0)
                {
                    return 0;
                }
                // Integer division truncates: 199 of 200 gives 99, and 1 of 3 gives 33.
                int percentage = (_emailsProcessed * 100) / _totalEmailsToProcess;

                // 100 is reported only when both counts are equal; any other pair whose division
                // lands on 100 is held at 99.
                if (percentage == 100 && _totalEmailsToProcess != _emailsProcessed)
                {
                    return 99;
                }
                return percentage;
            }
            
        }
    }
}
