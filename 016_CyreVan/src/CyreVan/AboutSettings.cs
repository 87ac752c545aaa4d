using System;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Media.Effects;
using Microsoft.Win32;

namespace CyreVan
{
    /// <summary>
    /// Settings for the About Window
    /// </summary>
    public sealed class AboutSettings
    {
        /// <summary>
        /// Created together with the settings object, so the forwarding properties never reach a
        /// null instance. It holds only ProgramName, SalesEmail and LicenseStatus.
        /// </summary>
        private AboutWindow.AboutData aboutData = new AboutWindow.AboutData();

        /// <summary>
        /// Settings for the About Window
        /// </summary>
        public AboutSettings()
        { }

        /// <summary>
        /// Name of the program example: Binary IQ TCP/IP Library
        /// </summary>
        public string ProgramName
        {
            get
            {
                // Reads straight from aboutData, so the getter and setter always agree with what
                // that object holds.
                return aboutData.ProgramName;
            }
            set
            {
                aboutData.ProgramName = value;
            }
        }

        /// <summary>
        /// Version number example: 5.0.31
        /// </summary>
        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Copyright text built from the current year and the company name
        /// </summary>
        public string Copyright
        {
            get
            {
                // Rebuilt on every read, so the year follows the local clock at the moment of
                // reading. The resource format gets the year as argument 0 and CompanyName as
                // argument 1.
                return string.Format(CaptionResources.Copyright,
                        DateTime.Now.Year.ToString(), CompanyName);
            }
        }

        /// <summary>
        /// Name of the company who makes the software
        /// </summary>
        public string CompanyName
        {
            get;
            set;
        }

        /// <summary>
        /// Sales email address
        /// </summary>
        public string SalesEmail
        {
            get
            {
                return aboutData.SalesEmail;
            }
            set
            {
                aboutData.SalesEmail = value;
            }
        }

        /// <summary>
        /// Sales phone number
        /// </summary>
        public string SalesPhone
        {
            get;
            set;
        }

        /// <summary>
        /// Support email address
        /// </summary>
        public string SupportEmail
        {
            get;
            set;
        }

        /// <summary>
        /// Website
        /// </summary>
        public string WebSite
        {
            get;
            set;
        }

        /// <summary>
        /// License status information
        /// </summary>
        public string LicenseStatus
        {
            get
            {
                return aboutData.LicenseStatus;
            }
            set
            {
                aboutData.LicenseStatus = value;
            }
        }

        /// <summary>
        /// mailto for the sales email address
        /// </summary>
        public Uri SalesEmailUri
        {
            get
            {
                // A new Uri is built on each read from the current SalesEmail, which is kept in
                // aboutData. Later changes to that address show up here without any extra step.
                return new Uri("mailto:" + SalesEmail);
            }
        }

        /// <summary>
        /// mailto for the support email address
        /// </summary>
        public Uri SupportEmailUri
        {
            get
            {
                // Built the same way as SalesEmailUri. SupportEmail, though, is an auto-property
                // and is not held in aboutData.
                return new Uri("mailto:" + SupportEmail);
            }
        }
    }
}
