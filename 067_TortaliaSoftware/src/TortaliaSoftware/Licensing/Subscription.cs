/*
 * Decides whether the supplied user name and license match a list of known cracked entries, and
 * exposes the result through ValidLicense and AdditionalInfo. The constructor runs a fixed
 * sequence. It reads and decrypts the entries saved in the current user's registry, rebuilds a
 * built-in list, and appends any built-in entries missing from the registry list. It writes the
 * merged list back only when something was appended, and only then checks the name and license
 * against it. Every registry value goes through SaveKeyToRegistry or ReadFromRegistry, which
 * encrypt and decrypt it with Rijndael under the constructor's key, all beneath one subkey.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Win32;
using TortaliaSoftware.Common;

#endregion

namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Check all cracks available
    /// </summary>
    internal class Subscription
    {
        #region Class Members
        /// <summary>
        /// Key for every registry value this class encrypts or decrypts; the constructor assigns it
        /// before the first registry read, which needs it.
        /// </summary>
        private string _encryptionKey = string.Empty;
        private string _productCode = string.Empty;
        private string _productName = string.Empty;
        private string _website = string.Empty;
        private string _userName = string.Empty;
        private string _license = string.Empty;

        /// <summary>
        /// Count read from the registry; entries with both fields empty are skipped, so
        /// _registryCracks can end up holding fewer than this.
        /// </summary>
        private int _registryCrackCount = 0;
        private string _additionalInfo = string.Empty;
        private bool _registrySaveNeeded = false;
        /// <summary>
        /// Starts true, so the license stays valid unless CheckForSubscription finds a matching
        /// entry.
        /// </summary>
        private bool _validLicense = true;

        /// <summary>
        /// Merged list: registry entries first, then any built-in entries appended by
        /// CombineMemoryAndRegistrySubscriptions; this is the list written back and checked.
        /// </summary>
        List<Entry> _registryCracks = new List<Entry>();
        private List<Entry> _memoryCracks = new List<Entry>();
        
        private const bool ALLOW_IDE = false;

        private const string REGISTRY_PATH = "SOFTWARE\\Microsoft\\Internet Explorer\\OtherSettings";
        private const string CRACK_MESSAGE = "Software piracy is a crime. You are running a cracked version of [PRODUCTNAME]. Please purchase a full version at [WEBSITE]";

        
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="encryptionKey"></param>
        /// <param name="productCode"></param>
        /// <param name="productName"></param>
        /// <param name="website"></param>
        /// <param name="userName"></param>
        /// <param name="license"></param>
        public Subscription(string encryptionKey, string productCode, string productName, string website, string userName, string license)
        {
            _encryptionKey = encryptionKey;
            _productCode = productCode;
            _productName = productName;
            _website = website;
            _userName = userName;
            _license = license;

            // The order matters: the merge needs both lists loaded, SaveSubscriptions writes only
            // when the merge set _registrySaveNeeded, and the check must see the merged list so
            // built-in entries count even when the registry is empty.
            LoadSubscriptionsFromRegistry();
            LoadSubscriptionsFromMemory();
            CombineMemoryAndRegistrySubscriptions();

            SaveSubscriptions();
            CheckForSubscription();

        }

        #endregion


        #region Private Members

        /// <summary>
        /// Is this a valid paid version or is it a crack
        /// </summary>
        private void CheckForSubscription()
        {
            // With no user name and no license there is nothing to check, so the instance reports
            // valid and no registry dates are read or written.
            if (_userName.Length == 0 && _license.Length == 0)
            {
                _validLicense = true;
                _additionalInfo = string.Empty;
            }
            else
            {
                TimeSpan ts = new TimeSpan();

                DateTime savedCompileDate = Util.cDate(ReadFromRegistry("FavoritesIndex"));
                DateTime installDate = Util.cDate(ReadFromRegistry("FavoritesFolder"));

                ts = DateTime.Today - savedCompileDate;

                // A MinValue date is taken as not stored yet. Example: the saved date is yesterday
                // and there is no install date, so ts.TotalDays is 1, not above 1, and the last
                // branch records today as the install date; with a saved date two days back, the
                // third branch instead moves the saved date to today. Once both dates are stored,
                // no branch writes.
                if (savedCompileDate == DateTime.MinValue)
                {
                    //First time running
                    SaveKeyToRegistry("FavoritesIndex", DateTime.Today.ToShortDateString());
                }
                else if (DateTime.Today < savedCompileDate && installDate == DateTime.MinValue)
                {
                    //Installed earlier and is now running later - not a first time trial
                    SaveKeyToRegistry("FavoritesIndex", DateTime.Today.ToShortDateString());
                }
                else if (installDate == DateTime.MinValue && ts.TotalDays > 1)
                {
                    //Running after the installation date - not a first time trial
                    SaveKeyToRegistry("FavoritesIndex", DateTime.Today.ToShortDateString());
                }
                else if (installDate == DateTime.MinValue)
                {
                    //Running on the installation date - record installation date
                    SaveKeyToRegistry("FavoritesFolder", DateTime.Today.ToShortDateString());
                }


                for (int i = 0; i < _registryCracks.Count; i++)
                {
                    // Reads as: the user name starts with the entry's name and either the license
                    // or the product code equals the entry's license, or the user name starts with
                    // the entry's name and the entry has no license. Because of StartsWith, an
                    // entry named "AB" also matches the user name "AB 42". The first match ends
                    // the method.
                    if (_userName.StartsWith(_registryCracks[i].UserName) && (_license == _registryCracks[i].License || _productCode == _registryCracks[i].License) ||
                        (_userName.StartsWith(_registryCracks[i].UserName) && _registryCracks[i].License.Length == 0))
                    {
                        _validLicense = false;
                        // Builds the message from the template with both placeholders replaced;
                        // this overwrites any text SaveToRegistry appended earlier.
                        _additionalInfo = Subscription.CRACK_MESSAGE;
                        _additionalInfo = _additionalInfo.Replace("[PRODUCTNAME]", _productName);
                        _additionalInfo = _additionalInfo.Replace("[WEBSITE]", _website);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Create a registry key and encrypt the value - ex textbox1.text = 5000
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool SaveKeyToRegistry(string key, string value)
        {
            // Since ret starts true, the result is simply the outcome of SaveToRegistry.
            bool ret = true;

            Encryption encrypt = new Encryption();
            encrypt.Key = _encryptionKey;

            // The value is stored as Rijndael ciphertext, so ReadFromRegistry must use the same
            // _encryptionKey to recover it.
            ret = ret && SaveToRegistry(key, encrypt.Encrypt(EncryptionProvider.Rijndael, value));

            return ret;
        }

        /// <summary>
        /// Create a subkey in my computer\hkey_current_user
        /// </summary>
        /// <param name="key">Registry key to add / example key = textbox1.text </param>
        /// <param name="value">Registry value example textbox1.text = 50</param>
        /// <returns></returns>
        private bool SaveToRegistry(string key, string value)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser;

                // CreateSubKey opens the subkey or creates it if absent, so the first write also
                // works when the subkey does not exist yet.
                RegistryKey registryPath = rk.CreateSubKey(REGISTRY_PATH);
                registryPath.SetValue(key, value, RegistryValueKind.String);
                return true;
            }
            catch
            {
                // Failure is reported through AdditionalInfo rather than thrown, and the caller
                // carries on with any remaining writes.
                _additionalInfo += "Could not save to registry.";
                return false;
            }
        }



        /// <summary>
        /// Get value for a registry key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string ReadFromRegistry(string key)
        {
            string ret = string.Empty;
            Encryption encrypt = new Encryption();
            encrypt.Key = _encryptionKey;

            try
            {
                RegistryKey rk = Registry.CurrentUser;
                // A read also creates the subkey if it is missing.
                RegistryKey registryPath = rk.CreateSubKey(REGISTRY_PATH);

                // A missing value yields the empty default, and any exception also gives empty, so
                // callers cannot tell the two apart.
                ret = registryPath.GetValue(key, string.Empty).ToString();
            }
            catch
            {
                ret = string.Empty;

            }

            // Only non-empty text is decrypted; empty stays empty.
            if (ret.Length > 0)
            {
                ret = encrypt.Decrypt(EncryptionProvider.Rijndael, ret);
            }

            return ret;
        }


        /// <summary>
        /// Combine Memory and Registry subscriptions
        /// </summary>
        private void CombineMemoryAndRegistrySubscriptions()
        {
            _registrySaveNeeded = false;

            bool crackFound = false;
            for (int i = 0; i < _memoryCracks.Count; i++)
            {
                crackFound = false;
                for (int j = 0; j < _registryCracks.Count; j++)
                {
                    // Both fields must match exactly, including case, for a built-in entry to
                    // count as already stored.
                    if (_memoryCracks[i].UserName == _registryCracks[j].UserName &&
                        _memoryCracks[i].License == _registryCracks[j].License)
                    {
                        crackFound = true;
                        break;
                    }
                }

                if (!crackFound)
                {
                    // Appending after the registry entries keeps existing entries at their
                    // indexes. Example: the registry holds 3 of the 10 built-in entries, so 7 are
                    // appended and a save is flagged.
                    _registryCracks.Add(_memoryCracks[i]);
                    _registrySaveNeeded = true;
                }
            }
        }


        /// <summary>
        /// Load the subscription values from the registry
        /// </summary>
        private void LoadSubscriptionsFromRegistry()
        {
            _registryCrackCount = Util.cInt(ReadFromRegistry("FavoriteCount"));

            Entry entry;

            for (int i = 0; i < _registryCrackCount; i++)
            {
                // Entry n is stored as two indexed values, the user name in FavoriteURLn and the
                // license in FavoriteDisplayNamen, matching the names SaveSubscriptions writes.
                entry = new Entry(ReadFromRegistry("FavoriteURL" + i.ToString().Trim()), ReadFromRegistry("FavoriteDisplayName" + i.ToString().Trim()));

                // Entries with both fields empty are dropped; an entry with only one field set is
                // kept.
                if (entry.UserName.Length > 0 || entry.License.Length > 0)
                {
                    _registryCracks.Add(entry);
                }
            }

        }


        private void AddSubscriptionToMemory(string userName, string license)
        {
            _memoryCracks.Add(new Entry(userName, license));
        }

        /// <summary>
        /// Load the subscription values into memory
        /// </summary>
        private void LoadSubscriptionsFromMemory()
        {
            // Replacing the list means a repeated call does not duplicate entries.
            _memoryCracks = new List<Entry>();

            AddSubscriptionToMemory("Alex Sample", "CRYPT");
            AddSubscriptionToMemory("Alex Sample", "FTP");
            AddSubscriptionToMemory("Alex Sample", "WIZ");
            AddSubscriptionToMemory("Alex Sample", "ADIFF");

            AddSubscriptionToMemory("Chris Example", "CRYPT");

            AddSubscriptionToMemory("Pat Testcase", "NUNIT");

            AddSubscriptionToMemory("jordan placeholder", "WIZ");
            AddSubscriptionToMemory("jordan placeholder", "LOG");

            AddSubscriptionToMemory("Sam Fictional 100001", "MAIL");

            // An empty license means this entry matches on the user name prefix alone, whatever
            // license is given.
            AddSubscriptionToMemory("Robin Invented 100002", "");
         
            
        }

        /// <summary>
        /// Save the subscriptions to the registry
        /// </summary>
        private void SaveSubscriptions()
        {
            //If we need to save them then save increasing integers for the header otherwise number will stop at deleted record
            if (_registrySaveNeeded)
            {
                for (int i = 0; i < _registryCracks.Count; i++)
                {
                    SaveKeyToRegistry("FavoriteURL" + i.ToString().Trim(), _registryCracks[i].UserName);
                    SaveKeyToRegistry("FavoriteDisplayName" + i.ToString().Trim(), _registryCracks[i].License);
                }

                // The count is written after the indexed pairs and equals the number of pairs this
                // loop wrote, so the next load reads exactly those.
                SaveKeyToRegistry("FavoriteCount", _registryCracks.Count.ToString().Trim());
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Is it a valid subscription / license
        /// </summary>
        public bool ValidLicense
        {
            get
            {
                return _validLicense;
            }
        }

        /// <summary>
        /// Any additional information on the license
        /// </summary>
        public string AdditionalInfo
        {
            get
            {
                // Holds the crack message, text from a failed registry save, or empty.
                return _additionalInfo;
            }
        }
        #endregion

    }
}
