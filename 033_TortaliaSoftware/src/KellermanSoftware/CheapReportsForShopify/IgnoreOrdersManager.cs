using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.CheapReportsForShopify
{
    /// <summary>
    /// Keeps the list of test orders to ignore (e-mails and order numbers, one a line or separated
    /// by commas) between sessions, in a text file in the user's application data folder
    /// </summary>
    class IgnoreOrdersManager
    {
        public IgnoreOrdersManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Properties.Resources.ProductName, "IgnoreOrders.txt"))
        {
        }

        public IgnoreOrdersManager(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }

        public string LoadIgnoreOrders()
        {
            return File.Exists(FilePath) ? File.ReadAllText(FilePath) : string.Empty;
        }

        public void SaveIgnoreOrders(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, text ?? string.Empty);
        }

        /// <summary>
        /// The e-mails and order numbers of the text, trimmed, without empty entries
        /// </summary>
        public List<string> GetIgnoreEmailsAndOrderNumbers(string text)
        {
            return (text ?? string.Empty)
                .Split(new[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToList();
        }
    }
}
