/*
 * Decides at construction time whether a user name and license match a built-in blocklist. The
 * constructor stores the inputs, fills _fraudList and runs CheckForFraud, so ValidLicense and
 * AdditionalInfo are fixed once the object exists. A match sets ValidLicense to false and fills
 * AdditionalInfo with a message naming the product and website.
 */
using System.Collections.Generic;

namespace KellermanSoftware.Licensing
{
    /// <summary>
    ///     Performs detection on fraudulent licenses
    /// </summary>
    internal class FraudLogic
    {
        /// <summary>
        ///     The constructor which determines if there is fraud
        /// </summary>
        /// <param name="productCode">The product code</param>
        /// <param name="productName">The product name</param>
        /// <param name="website">The website</param>
        /// <param name="userName">The licensee name</param>
        /// <param name="license">The license key</param>
        public FraudLogic(string productCode, string productName, string website, string userName, string license)
        {
            _productCode = productCode;
            _productName = productName;
            _website = website;
            _userName = userName;
            _license = license;

            // The list must be loaded before the check runs, because CheckForFraud scans
            // _fraudList.
            LoadFraudList();
            CheckForFraud();
        }

        /// <summary>
        ///     True if the license is valid
        /// </summary>
        public bool ValidLicense
        {
            get { return _validLicense; }
        }

        /// <summary>
        ///     Additional text to display to the user
        /// </summary>
        public string AdditionalInfo
        {
            get { return _additionalInfo; }
        }

        /// <summary>
        ///     Loads the static fraudulent entries (cracked versions)
        /// </summary>
        private void LoadFraudList()
        {
            _fraudList = new List<Entry>();

            // Each entry pairs a user-name prefix with either a license value or a product code.
            // Matching uses StartsWith, so a listed name also catches longer names that begin with
            // it.
            AddToFraudList("Alex Sample", "CRYPT");
            AddToFraudList("Alex Sample", "FTP");
            AddToFraudList("Alex Sample", "WIZ");
            AddToFraudList("Alex Sample", "ADIFF");
            AddToFraudList("Brian Example", "CRYPT");
            AddToFraudList("Carl Testman", "NUNIT");
            AddToFraudList("dana placeholder", "WIZ");
            AddToFraudList("dana placeholder", "LOG");
            AddToFraudList("Evan Demo 100818", "MAIL");
            // An empty license in an entry blocks the name whatever license or product code is
            // supplied.
            AddToFraudList("Frank Sampleton 100832", "");
            AddToFraudList("Gary Mockton", "MAIL");
            AddToFraudList("Sample Mail Tool 102508", "MAIL");
            AddToFraudList("Hank Fakerson", "");
            AddToFraudList("Ivan Nobody 202774", "MAIL");
            AddToFraudList("Jack Unnamed 202775", "");
            AddToFraudList("Kara Fictional 202770", "DEVICEUA");
        }

        /// <summary>
        ///     Adds a new entry to the fraud list
        /// </summary>
        /// <param name="userName">user name</param>
        /// <param name="license">license key or product code</param>
        private void AddToFraudList(string userName, string license)
        {
            _fraudList.Add(new Entry(userName, license));
        }

        /// <summary>
        ///     Goes through the fraud list to see if there is a crack
        /// </summary>
        private void CheckForFraud()
        {
            const string CRACK_MESSAGE = "Software piracy is a crime. You are running a cracked version of [PRODUCTNAME]. Please purchase a full version at [WEBSITE]";

            // With no user name and no license there is nothing to compare, so the result is valid
            // with no message. Because _validLicense already starts true, a run with no match
            // leaves the same outcome.
            if (_userName.Length == 0 && _license.Length == 0)
            {
                _validLicense = true;
                _additionalInfo = string.Empty;
                return;
            }

            for (int i = 0; i < _fraudList.Count; i++)
            {
                // Since && binds tighter than ||, this reads as three alternatives, each needing
                // the user name to start with the entry's name. The license then equals the
                // entry's value, or the product code equals it, or the entry's value is empty. For
                // example, an entry with value "MAIL" matches user "Name Ltd" with license "MAIL",
                // or any license when the product code is "MAIL". The comparison is
                // case-sensitive.
                if (_userName.StartsWith(_fraudList[i].UserName) && _license == _fraudList[i].License ||
                    _userName.StartsWith(_fraudList[i].UserName) && _productCode == _fraudList[i].License ||
                    _userName.StartsWith(_fraudList[i].UserName) && _fraudList[i].License.Length == 0)
                {
                    // The first matching entry decides the result, and break stops the scan.
                    _validLicense = false;
                    _additionalInfo = CRACK_MESSAGE;
                    // The placeholders are filled from the constructor arguments, so an empty
                    // product name or website leaves a gap in the message.
                    _additionalInfo = _additionalInfo.Replace("[PRODUCTNAME]", _productName);
                    _additionalInfo = _additionalInfo.Replace("[WEBSITE]", _website);

                    break;
                }
            }
        }


        /// <summary>
        ///     Contains a list of fraudulent entries (cracked versions)
        /// </summary>
        private List<Entry> _fraudList = new List<Entry>();

        /// <summary>
        ///     The product code
        /// </summary>
        private readonly string _productCode = string.Empty;

        /// <summary>
        ///     The product name
        /// </summary>
        private readonly string _productName = string.Empty;

        /// <summary>
        ///     The website
        /// </summary>
        private readonly string _website = string.Empty;

        /// <summary>
        ///     The user name
        /// </summary>
        private readonly string _userName = string.Empty;

        /// <summary>
        ///     The license key
        /// </summary>
        private readonly string _license = string.Empty;

        /// <summary>
        ///     Informational text
        /// </summary>
        private string _additionalInfo = string.Empty;

        /// <summary>
        ///     True if the license is a cracked or fake version
        /// </summary>
        private bool _validLicense = true;
    }
}
