/*
 * Three kinds of registry change: an item added, deleted or changed.
 */
namespace StartupStar.Controller.RegistryMonitor
{
    public enum RegistryChange
    {
        Added,
        Deleted,
        Changed
    }
}
