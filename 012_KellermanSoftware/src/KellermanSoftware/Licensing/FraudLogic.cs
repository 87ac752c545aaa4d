/*
 * Decides once, at construction, whether a user name and license match a built-in deny list, and
 * exposes the verdict and a message through read-only properties. The constructor stores its
 * inputs, fills the list, then runs the check, so the result never changes afterward. An entry
 * matches when the user name starts with the entry's name and the entry's license equals the given
 * license or the product code, or is empty.
 */
using System.Collections.Generic;

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// This class will load a fraud list to determine if there is a fraudulent user
    /// This class can be modified based upon your needs
    /// </summary>
    internal class FraudLogic
    {
        #region "Private variables"

        /// <summary>
        /// The two bracketed placeholders are replaced with the product name and website when a
        /// match is found.
        /// </summary>
        private const string CRACK_MESSAGE = "Software piracy is a crime. You are running a cracked version of [PRODUCTNAME]. Please purchase a full version at [WEBSITE]";

        /// <summary>
        /// Compared against each entry's License, so an entry can block a name for a whole product.
        /// </summary>
        private readonly string _productCode = string.Empty;
        private readonly string _productName = string.Empty;
        private readonly string _website = string.Empty;

        private readonly string _userName = string.Empty;
        private readonly string _license = string.Empty;
        private string _additionalInfo = string.Empty;
        /// <summary>
        /// Starts true, and only a match in CheckForFraud sets it false.
        /// </summary>
        private bool _validLicense = true;
        /// <summary>
        /// Replaced by LoadFraudList in the constructor.
        /// </summary>
        private List<Entry> _fraudList = new List<Entry>();

        #endregion

        #region "Constructors"

        /// <summary>
        /// This class will load a fraud list to determine if there is a fraudulent user
        /// This class can be modified based upon your needs
        /// </summary>
        /// <param name="productCode">Code for product purchase</param>
        /// <param name="productName">User friendly name for product</param>
        /// <param name="website">User friendly website to purchase</param>
        /// <param name="userName">User name getting checked</param>
        /// <param name="license">License entered</param>
        public FraudLogic(string productCode, string productName, string website, 
            string userName, string license)
        {
            _productCode = productCode;
            _productName = productName;
            _website = website;
            _userName = userName;
            _license = license;

            // LoadFraudList must run first; with an empty list CheckForFraud would find no match
            // and report every user as valid.
            LoadFraudList();
            CheckForFraud();
        }

        #endregion

        #region "Private methods"

        void LoadFraudList()
        {
            // Building a new list makes the contents fixed for every instance.
            _fraudList = new List<Entry>();
            AddToFraudList("Tom Sample", "CRYPT");
            AddToFraudList("Tom Sample", "FTP");
            AddToFraudList("Tom Sample", "WIZ");
            AddToFraudList("Tom Sample", "ADIFF");
            AddToFraudList("Sam Example", "CRYPT");
            AddToFraudList("Lee Tester", "NUNIT");
            AddToFraudList("pat placeholder", "WIZ");
            AddToFraudList("pat placeholder", "LOG");
            AddToFraudList("Chris Demo 100818", "MAIL");
            // An empty license means this name prefix is flagged whatever license or product is
            // given.
            AddToFraudList("Dana Mock 100832", "");
            AddToFraudList("Robin Fake", "MAIL");
            AddToFraudList("Sample Company 102508", "MAIL");
            AddToFraudList("Kim Dummy", "");
            AddToFraudList("Terry Stub 202774", "MAIL");
            AddToFraudList("Alex Fixture 202775", "");
            AddToFraudList("Jamie Trial-Case 202770", "DEVICEUA");
        }

        void AddToFraudList(string userName, string license)
        {
            // Duplicates are allowed and are harmless, because the first match stops the search.
            _fraudList.Add(new Entry(userName, license));
        }

        void CheckForFraud()
        {            
            // Both inputs empty means valid with no message; a null user name or license throws on
            // Length here, and the constructor does not catch it.
            if (_userName.Length == 0 && _license.Length == 0)
            {
                _validLicense = true;
                _additionalInfo = string.Empty;
            }
            else
            {
                for (int i = 0; i < _fraudList.Count; i++)
                {
                    // StartsWith is case-sensitive and culture-aware by default. For example, an
                    // entry ("abc", "") flags "abc 123" with any license. An entry ("abc", "X1")
                    // flags it only when the license or the product code is "X1". An empty user
                    // name with a non-empty license matches no entry here, so it stays valid.
                    if ( (_userName.StartsWith(_fraudList[i].UserName) && _license == _fraudList[i].License) ||
                        (_userName.StartsWith(_fraudList[i].UserName) && _productCode == _fraudList[i].License) ||
                        (_userName.StartsWith(_fraudList[i].UserName) && _fraudList[i].License.Length == 0))
                    {
                        // The first matching entry sets the verdict and message, then break ends
                        // the search.
                        _validLicense = false;
                        _additionalInfo = CRACK_MESSAGE;
                        _additionalInfo = _additionalInfo.Replace("[PRODUCTNAME]", _productName);
                        _additionalInfo = _additionalInfo.Replace("[WEBSITE]", _website);
                        break;
                    }
                }
            } 
           
        }

        #endregion

        #region "Public Properties"

        /// <summary>
        /// Is the user a fraudulent user?
        /// </summary>
        public bool ValidLicense { get { return _validLicense; } }

        /// <summary>
        /// Additional information about the fraud
        /// </summary>
        public string AdditionalInfo { get { return _additionalInfo; } }

        #endregion

    }

}
