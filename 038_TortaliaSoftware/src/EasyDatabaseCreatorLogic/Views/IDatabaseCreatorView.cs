using KellermanSoftware.NetDataAccessLayer;

namespace Tortalia.EasyDatabaseCreatorLogic.Views
{
    /// <summary>
    /// The main window: the table being edited, and whether the project has unsaved changes
    /// </summary>
    public interface IDatabaseCreatorView
    {
        bool IsDirty { get; set; }
        Table SelectedTable { get; }
    }
}
