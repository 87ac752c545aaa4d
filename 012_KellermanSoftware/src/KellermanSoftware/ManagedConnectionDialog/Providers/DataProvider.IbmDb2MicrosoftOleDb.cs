/*
 * Sets up a connection-dialog provider by filling lists inherited from BaseProvider: a help entry,
 * four basic connection fields and several advanced settings. The DialogType property then picks
 * the server-and-database layout.
 */
namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    public class IbmDb2MicrosoftOleDbProvider : BaseProvider
    {

        public IbmDb2MicrosoftOleDbProvider()
            : base(IbmDb2OleDbProvider.Ⴍ(1, 27, null, 1983771506))
        {
            HelpList.Add(FileMakerProODBCProvider.Ⴐ(9L, 1, null, 1738594869));
            // Basic fields are keyed by DataKey values for server, database, user id and password.
            // Each label text comes from a helper call rather than a literal.
            DataProperties.Add(new DataProperty(DataKey.Server, IbmDb2OleDbProvider.Ⴍ(8, 17, null, 1983771396)));
            DataProperties.Add(new DataProperty(DataKey.Database, FileMakerProODBCProvider.Ⴐ(7L, 0, null, 1738595462)));
            DataProperties.Add(new DataProperty(DataKey.UserId, IbmDb2OleDbProvider.Ⴍ(2, 0, null, 1983774039)));
            DataProperties.Add(new DataProperty(DataKey.Password, FileMakerProODBCProvider.Ⴐ(3L, 0, null, 1738594287)));
            // AddAdvanced takes two strings per setting. The separate AlwaysAdvanced list is
            // filled in between these calls.
            AddAdvanced(FileMakerProODBCProvider.Ⴐ(4L, 4, null, 1738592512), IbmDb2OleDbProvider.Ⴍ(5, 22, null, 1983771451));
            AddAdvanced(InformixProvider.Ⴐ(10, 1, 1317553942), FileMakerProODBCProvider.Ⴐ(9L, 8, null, 1738594912));
            AlwaysAdvanced.Add(InformixProvider.Ⴐ(10, 7, 1317553936));
            AddAdvanced(FileMakerProODBCProvider.Ⴐ(9L, 1, null, 1738594940), IbmDb2OleDbProvider.Ⴍ(2, 30, null, 1983771592));
            AlwaysAdvanced.Add(FileMakerProODBCProvider.Ⴐ(15L, 1, null, 1738594940));
        }

        public override DialogType DialogType
        {
            get
            {
                // This is a fixed value, so the dialog layout does not depend on any entered data.
                return DialogType.ServerAndDatabase;
            }
        }
    }
}
