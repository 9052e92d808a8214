namespace StartupStar.Model.Enum
{
    /// <summary>
    /// Type, welche View sichtbar ist, ...
    /// View - Normal, Settings
    /// </summary>
    public enum VisibleView
    {
        /// <summary>
        /// Explicit values keep Normal as the default of an unset field.
        /// </summary>
        Normal = 0,
        Settings = 1,
    }
}
