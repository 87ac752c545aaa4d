/*
 * Configures a connection-dialog provider registered under the name "System.Data.SybaseClient" and
 * exposes a few static helpers. The constructor fills collections inherited from BaseProvider: a
 * help entry, four data properties, an always-advanced keyword and a long run of advanced keyword
 * registrations. The dialog type is fixed as Simple. The static helpers each forward one call to a
 * framework API. They share no state with each other or with the provider instance.
 */
#region Included Modules
using System;
using System.Data.Sql;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
#endregion

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    public class SybaseAdaptiveAseProvider : BaseProvider
    {
        #region Constructors

        /// <summary>
        /// All registration runs inside the constructor, so an instance is fully populated as soon
        /// as it is created.
        /// </summary>
        public SybaseAdaptiveAseProvider()
            : base("System.Data.SybaseClient")
        {

            HelpList.Add("http://go.microsoft.com/fwlink/p/?LinkId=227791");
            // Each DataProperty pairs a DataKey with the connection-string keyword used for that
            // value.
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
            // AddAdvanced is called in two shapes: a keyword with one string, or a keyword with an
            // array of alternative spellings plus a string. Several calls repeat the same first
            // argument, such as Data Source, with different second arguments.
            AddAdvanced("AttachDBFilename", "AttachDBFilename");
            // Initial Catalog goes into AlwaysAdvanced and is also a DataProperty, so it appears
            // in both collections.
            AlwaysAdvanced.Add("Initial Catalog");
            AddAdvanced("Data Source", String.Empty);
            AddAdvanced("File Name", new[] { "File Name", "FileName", "File Version" }, "File Name");
            AddAdvanced("Integrated Security", new[] { "Trusted_Connection", "Trusteded Connection" }, "Integrated Security");
            AddAdvanced("Connection String", String.Empty);
            AddAdvanced("Initial Catalog", "Database");
            AddAdvanced("Database", "Network library");
            AddAdvanced("Enlist", "Enlist");
            AddAdvanced("Data Source", "Initial File Name");
            AddAdvanced("Default Database", "Default Database");
            AddAdvanced("Data Source", new[] { "Server", "SERVER" }, "Network Address");
            AddAdvanced("Driver", String.Empty);
            AddAdvanced("IPDictionary", String.Empty);
            AddAdvanced("Addr", "Addr");
            AddAdvanced("User ID", new[] { "UID" }, "UID");
            AddAdvanced("Data Source", "ServerName");
            AddAdvanced("ConnectionTimeout", new[] { "CT", "Connection Timeout" }, "ConnectionTimeout");
            AddAdvanced("Hostname", String.Empty);
            AddAdvanced("Encrypt", String.Empty);
            AddAdvanced("Name", String.Empty);
            AddAdvanced("Data Source", String.Empty);
            AddAdvanced("Data Source", "Server Name");
            AddAdvanced("Application Name", "Application Name");
            AddAdvanced("Data Source", "Source");
            AddAdvanced("Password", new[] { "PWD", "Password", "User Password" }, "Password");
            AddAdvanced("Data Source", "Data Source");
            AddAdvanced("Data Source", new[] { "Data Provider", "DATA SOURCE" }, "Data Provider");
            AddAdvanced("Location", "Location");
            AddAdvanced("Data Source", "Host");
            AddAdvanced("Network Library", "Network Library");
            AddAdvanced("DSN", "DSN");
            AddAdvanced("Data Source", "DataSource");
            AddAdvanced("Data Source", new[] { "Network URL", "Address" }, "Data Source");
            AddAdvanced("User ID", new[] { "UID" }, "User ID");
        }

        /// <summary>
        /// Returns the same value for every instance, whatever the connection settings.
        /// </summary>
        public override DialogType DialogType => DialogType.Simple;

        #endregion

        #region Methods

        /// <summary>
        /// These helpers do no validation, so framework exceptions surface unchanged; a null
        /// control throws NullReferenceException here.
        /// </summary>
        internal static void SetTabStop<TControl>(TControl control, bool tabStop) where TControl : Control
        {
            control.TabStop = tabStop;
        }

        internal static DirectoryInfo CreateDirectory(string path)
        {
            // If the directory already exists, its DirectoryInfo is returned without error.
            // Missing parent directories are created along the way.
            return Directory.CreateDirectory(path);
        }

        internal static DialogResult ShowDialog<TForm, TOwner>(TForm form, TOwner owner)
            where TForm : Form
            where TOwner : IWin32Window
        {
            // The form is shown modally, and the call returns only after it closes.
            return form.ShowDialog(owner);
        }

        internal static string GetFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        /// <summary>
        /// The Size is passed by ref, so it is read in place rather than copied; only Width is
        /// read.
        /// </summary>
        internal static int GetWidth(ref Size size)
        {
            return size.Width;
        }

        internal static void SetDropDownStyle<TComboBox>(TComboBox comboBox, ComboBoxStyle style) where TComboBox : ComboBox
        {
            comboBox.DropDownStyle = style;
        }

        internal static string Substring(string value, int startIndex)
        {
            // For example, "Server" with startIndex 3 gives "ver". A startIndex equal to the
            // length gives an empty string, and a larger one throws ArgumentOutOfRangeException.
            return value.Substring(startIndex);
        }

        internal static void SetCompatibleTextRenderingDefault(bool defaultValue)
        {
            // This must run before the application creates its first window; otherwise Windows
            // Forms throws InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(defaultValue);
        }

        #endregion
    }
}
