namespace StartupStar.ViewModel.ViewModels
{
    /// <summary>
    /// Disabled is the first member, so it is the value of an uninitialized field.
    /// </summary>
    public enum FirewallStatus
    {
        /// <summary>
        /// Firewall ist nicht aktiv
        /// </summary>
        Disabled,
        /// <summary>
        /// Firewall ist aktiv
        /// </summary>
        Running,
        /// <summary>
        /// Firewall ist pausiert
        /// </summary>
        Paused,
    }
}
