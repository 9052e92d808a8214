/*
 * Two delegate types share one signature: the raising watcher, a key and a value.
 */
namespace StartupStar.Controller.RegistryMonitor
{
    public delegate void ChangeRegistryItem(RegistrySystemWatcher registrySystemWatcher, string key, string value);
    public delegate void NewRegistryItem(RegistrySystemWatcher registrySystemWatcher, string key, string value);
}
