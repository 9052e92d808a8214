namespace PritaNix.Controls.Dialogs.AbMessageBox.Enums
{
    public enum AbMessageBoxImage
    {
        None,
        Information,
        Error
    }
}
