/*
 * Decides once, at construction, whether a supplied user name and license match a built-in block
 * list, and exposes the outcome through ValidLicense and AdditionalInfo. The constructor stores
 * its arguments, rebuilds the list and runs the check, so the two results never change afterwards.
 * A match sets ValidLicense to false and fills AdditionalInfo with a message naming the product
 * and website; otherwise the defaults of true and an empty string stand.
 */
#region NamespaceS

using System;
using System.Collections.Generic;

#endregion

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// One block-list record: a user-name prefix and a license code, where an empty code stands for
    /// any license.
    /// </summary>
    internal class Entry
    {
        private string _userName = string.Empty;
        private string _license = string.Empty;

        public Entry(string userName, string license)
        {
            _userName = userName;
            _license = license;
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string License
        {
            get { return _license; }
            set { _license = value; }
        }

    }

    /// <summary>
    /// Handles fraud detection and adding and removing users from the fraud list
    /// </summary>
    internal class FraudLogic
    {
        #region  Members
        private const string CRACK_MESSAGE = "Software piracy is a crime. You are running a cracked version of [PRODUCTNAME]. Please purchase a full version at [WEBSITE]";

        private readonly string _productCode = string.Empty;
        private readonly string _productName = string.Empty;
        private readonly string _website = string.Empty;
        private readonly string _userName = string.Empty;
        private readonly string _license = string.Empty;
        private string _additionalInfo = string.Empty;

        /// <summary>
        /// Defaults to valid; only CheckForFraud clears it.
        /// </summary>
        private bool _validLicense = true;
        private List<Entry> _fraudList = new List<Entry>();

        #endregion

        #region Constructor

        public FraudLogic(string productCode, string productName, string website, string userName, string license)
        {
            _productCode = productCode;
            _productName = productName;
            _website = website;
            _userName = userName;
            _license = license;

            // The list must be filled before the check, since CheckForFraud only walks entries
            // already loaded.
            LoadFraudList();

            CheckForFraud();

        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Load the internal fraud list
        /// </summary>
        private void LoadFraudList()
        {
            // Starts from a fresh list so reloading never duplicates entries.
            _fraudList = new List<Entry>();

            AddToFraudList("Alan Porter", "CRYPT");
            AddToFraudList("Alan Porter", "FTP");
            AddToFraudList("Alan Porter", "WIZ");
            AddToFraudList("Alan Porter", "ADIFF");
            AddToFraudList("Brian Cole", "CRYPT");
            AddToFraudList("Carl Dunmore", "NUNIT");

            AddToFraudList("dana fields", "WIZ");
            AddToFraudList("dana fields", "LOG");
            AddToFraudList("Evan Hartley 100818", "MAIL");
            AddToFraudList("Frank Ivers 100832", string.Empty);
            AddToFraudList("George Lamb", "MAIL");
            AddToFraudList("Open Mailbox Tools 102508", "MAIL");
            AddToFraudList("Ian Norris", string.Empty);
        }

        /// <summary>
        /// Add an entry to the fraudulent list
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="license"></param>
        private void AddToFraudList(string userName, string license)
        {
            _fraudList.Add(new Entry(userName, license));
        }

        /// <summary>
        /// Flags the first entry whose user name is a case-sensitive prefix of the supplied one and
        /// whose license equals the supplied license, equals the product code, or is empty. For
        /// example, an entry with license "MAIL" flags any user name starting with its name when
        /// the product code is "MAIL", whatever license was given. The user name must be non-null,
        /// since its Length is read first.
        /// </summary>
        private void CheckForFraud()
        {
            //If there is no data then they didn't give us any
            //registration information.
            if (_userName.Length == 0 && _license.Length == 0)
            {
                // With neither a user name nor a license there is nothing to compare, so the
                // result is reset to valid.
                _validLicense = true;
                _additionalInfo = string.Empty;
                return;
            }

            for (int i = 0; i < _fraudList.Count; i++)
            {
                //Same user name is in the fraud list,
                //Same license is in the fraud list
                //Not allowed, every user is assigned a unique license
                if ((_userName.StartsWith(_fraudList[i].UserName) && _license == _fraudList[i].License) ||
                    (_userName.StartsWith(_fraudList[i].UserName) && _productCode == _fraudList[i].License) ||
                    (_userName.StartsWith(_fraudList[i].UserName) && _fraudList[i].License.Length == 0)
                    )
                {
                    _validLicense = false;
                    _additionalInfo = CRACK_MESSAGE;
                    // Placeholders are replaced one at a time; a null product name or website
                    // simply removes its placeholder.
                    _additionalInfo = _additionalInfo.Replace("[PRODUCTNAME]", _productName);
                    _additionalInfo = _additionalInfo.Replace("[WEBSITE]", _website);

                    // Stops at the first match, so later entries cannot change the result.
                    return;
                }
            }
        }

        #endregion

        #region Public Properties

        public bool ValidLicense
        {
            get { return _validLicense; }
        }

        public string AdditionalInfo
        {
            get { return _additionalInfo; }
        }
        #endregion
    }

}
