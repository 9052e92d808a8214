using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace StartupStar.Controller.RegistryMonitor
{
    /// <summary>
    /// Raises RegChanged when a registry key changes. On Windows it waits for the system's change
    /// notification (RegNotifyChangeKeyValue); where the registry is emulated (Mono) it compares
    /// the key's values every half second.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        /// <summary>
        /// Used only off Windows. A value that changes and changes back within this interval is not
        /// noticed.
        /// </summary>
        private const int PollMilliseconds = 500;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter,
            SafeWaitHandle hEvent, bool fAsynchronous);

        private readonly RegistryKey _key;
        private readonly RegistryHive _hive;
        private readonly string _subKey;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public event EventHandler RegChanged;
        public event ErrorEventHandler Error;

        /// <summary>
        /// Read again each time the notification is re-armed, so a new filter applies from the next
        /// wait.
        /// </summary>
        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; } =
            RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security;

        public RegistryMonitor(RegistryKey registryKey)
        {
            _key = registryKey;
        }

        public RegistryMonitor(RegistryHive registryHive, string subKey)
        {
            _hive = registryHive;
            _subKey = subKey;
        }

        public bool IsMonitoring => _thread != null;

        /// <summary>Changes made after Start returns are reported.</summary>
        public void Start()
        {
            if (_thread != null)
                return;
            // Cleared so that a signal left by an earlier Stop does not end the new thread at
            // once.
            _stop.Reset();
            RegistryKey key;
            string snapshot;
            try
            {
                key = _key ?? RegistryKey.OpenBaseKey(_hive, RegistryView.Default).OpenSubKey(_subKey);
                if (key == null)
                    throw new ArgumentException("Registry key not found: " + _subKey);
                // Taken before the thread starts, so polling reports only changes made after
                // Start.
                snapshot = Snapshot(key);
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new ErrorEventArgs(e));
                return;
            }
            // A background thread does not keep the process alive on exit.
            _thread = new Thread(() => Monitor(key, snapshot)) { IsBackground = true, Name = "RegistryMonitor" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread == null)
                return;
            _stop.Set();
            // Must not be called from a RegChanged handler: that handler runs on this thread, and
            // Join would wait for itself.
            _thread.Join();
            _thread = null;
        }

        public void Dispose() => Stop();

        private void Monitor(RegistryKey key, string snapshot)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    WaitForNotifications(key);
                else
                    PollForChanges(key, snapshot);
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        private void WaitForNotifications(RegistryKey key)
        {
            using (var changed = new AutoResetEvent(false))
            {
                var handles = new WaitHandle[] { changed, _stop };
                while (true)
                {
                    // The notification fires once per registration, so it is re-armed before every
                    // wait. Passing false means subkeys below this key are not watched.
                    int result = RegNotifyChangeKeyValue(key.Handle, false, RegChangeNotifyFilter, changed.SafeWaitHandle, true);
                    if (result != 0)
                        throw new System.ComponentModel.Win32Exception(result);
                    // WaitAny returns the lowest signalled index. When a change and Stop arrive
                    // together, the change is raised first and Stop ends the next wait.
                    if (WaitHandle.WaitAny(handles) == 1)
                        return;
                    OnRegChanged();
                }
            }
        }

        private void PollForChanges(RegistryKey key, string last)
        {
            while (!_stop.WaitOne(PollMilliseconds))
            {
                string now = Snapshot(key);
                if (now == last)
                    continue;
                last = now;
                OnRegChanged();
            }
        }

        /// <summary>A handler's exception is reported through Error and the watch goes on.</summary>
        private void OnRegChanged()
        {
            try
            {
                RegChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new ErrorEventArgs(e));
            }
        }

        /// <summary>
        /// Values are compared through their string form, so a change inside a binary or
        /// multi-string value, which prints only as its type name, is not seen. Added or removed
        /// subkey names count as changes.
        /// </summary>
        private static string Snapshot(RegistryKey key) =>
            string.Join("\n", key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + key.GetValue(n))) + "\n" +
            string.Join("\n", key.GetSubKeyNames().OrderBy(n => n));
    }
}
