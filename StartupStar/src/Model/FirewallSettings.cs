/*
 * Firewall options. Every option defaults to true, so a fresh instance has the firewall active
 * with all notifications on.
 */
namespace StartupStar.Model
{
    public class FirewallSettings
    {
        public bool ActiveFirewall = true;
        public bool MinimizeToTrayIfIsActive = true;
        public bool ShowNotificationsForSuspiciousFolders { get; set; } = true;
        public bool ShowNotificationsOnBlockEntry = true;
    }
}
