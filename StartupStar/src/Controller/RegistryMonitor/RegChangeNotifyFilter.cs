using System;

namespace StartupStar.Controller.RegistryMonitor
{
    /// <summary>
    /// Values match the Windows REG_NOTIFY_CHANGE_* constants, so a combination can be passed
    /// directly to RegNotifyChangeKeyValue as its filter, e.g. Key | Value = 0x5. Members are
    /// single bits and can be OR-combined; zero means no filter and is not a named member. Value
    /// covers changes both to a value's data and to its size. Adding a member requires a matching
    /// Windows bit, since the number is handed to the API unchanged.
    /// </summary>
    [Flags]
    public enum RegChangeNotifyFilter
    {
        /// <remarks>
        ///     REG_NOTIFY_CHANGE_NAME-Wert des RegNotifyChangeKeyValue
        ///     Windows-Registry API-Methode.
        ///     Benachrichtigt den Aufrufer darüber, wenn das Ereignis auftritt (siehe die
        ///     RegistryChange-Aufzählung).
        /// </remarks>
        Key = 0x00000001,

        /// <remarks>
        ///     REG_NOTIFY_CHANGE_ATTRIBUTES-Wert des RegNotifyChangeKeyValue
        ///     Windows-Registry API-Methode.
        ///     Benachrichtigt den Aufrufer darüber, wenn das Ereignis auftritt (siehe die
        ///     RegistryChange-Aufzählung).
        /// </remarks>
        Attribute = 0x00000002,

        /// <remarks>
        ///     Eine Kombination der Werte REG_NOTIFY_CHANGE_LAST_SET und REG_NOTIFY_CHANGE_SIZE
        ///     der RegNotifyChangeKeyValue Windows-Registry API-Methode.
        ///     Benachrichtigt den Aufrufer bei der Erstellung des Ereignisses (siehe die
        ///     RegistryChange-Aufzählung).
        /// </remarks>
        Value = 0x00000004,

        /// <remarks>
        ///     REG_NOTIFY_CHANGE_SECURITY-Wert des RegNotifyChangeKeyValue
        ///     Windows-Registry API-Methode.
        ///     Benachrichtigt den Aufrufer darüber, wenn das Ereignis auftritt (siehe die
        ///     RegistryChange-Aufzählung).
        /// </remarks>
        Security = 0x00000008
    }
}
