/*
 * Keeps one eagerly created, process-wide instance, reached through Instance, holding the default
 * generated settings and a trial-mode flag.
 */
using KellermanSoftware.CheapReportsForShopify.Properties;
using System;
using System.ComponentModel;

namespace KellermanSoftware.CheapReportsForShopify
{
    sealed class ApplicationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once at type initialisation; the private constructor stops any other instance
        /// being made.
        /// </summary>
        static readonly ApplicationSettings _instance = new ApplicationSettings();
        Properties.Settings _settings;
        /// <summary>
        /// Starts true, so each run is in trial mode until set otherwise.
        /// </summary>
        bool mIsTrialMode = true;


        ApplicationSettings()
        {
            _settings = Properties.Settings.Default;
        }

        public static ApplicationSettings Instance
        {
            get
            {
                return _instance;
            }
        }

        public bool IsTrialMode
        {
            get { return this.mIsTrialMode; }
            set { this.mIsTrialMode = value; }
        }
        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Skips raising the event when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
