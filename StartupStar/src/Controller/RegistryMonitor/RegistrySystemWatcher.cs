/*
 * Watches a registry key and reports values that appear in it. Start takes a snapshot of the key's
 * value names and their string forms, then starts the wrapped RegistryMonitor. Each RegChanged
 * re-reads the key, raises NewRegistryItem for every name missing from the previous snapshot,
 * raises ChangeRegistryItem with empty strings, and keeps the new read as the next snapshot; both
 * events are raised only when NewRegistryItem has a subscriber. Monitor errors are passed on
 * through Error. Dispose detaches the monitor and closes a subkey opened by the hive constructors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace StartupStar.Controller.RegistryMonitor
{
    public class RegistrySystemWatcher : IDisposable
    {
        #region Properties

        public string Name { get; set; }

        #endregion

        #region private Properties

        /// <summary>
        /// Its RegChanged and Error events drive this class; Dispose sets it to null, after which
        /// Start and Stop do nothing.
        /// </summary>
        private RegistryMonitor _monitor;
        /// <summary>
        /// The last snapshot of value name to string value, used as the baseline for detecting new
        /// names; it stays null until Start runs.
        /// </summary>
        private Dictionary<string, string> _items;
        /// <summary>
        /// The key that snapshots read. For hive constructors it is the opened subkey, and it is
        /// null when the subkey does not exist or the hive is not one of the six handled.
        /// </summary>
        private readonly RegistryKey _regKey;
        /// <summary>The subkey that a hive constructor opened; Dispose closes it.</summary>
        private readonly RegistryKey _openedKey;

        #endregion

        #region Eventhandler

        public event ErrorEventHandler Error;
        public event NewRegistryItem NewRegistryItem;
        public event ChangeRegistryItem ChangeRegistryItem;

        #endregion

        #region Constructor

        /// <summary>
        /// The caller keeps ownership of the passed key: _openedKey stays null, so Dispose does not
        /// close it. Name is left null.
        /// </summary>
        public RegistrySystemWatcher(RegistryKey registryKey)
        {
            _regKey = registryKey;
            _monitor = new RegistryMonitor(registryKey);
            _monitor.RegChanged += _monitor_RegChanged;
            _monitor.Error += _monitor_Error;
        }

        public RegistrySystemWatcher(RegistryKey registryKey, string name)
        {
            Name = name;
            _regKey = registryKey;
            _monitor = new RegistryMonitor(registryKey);
            _monitor.RegChanged += _monitor_RegChanged;
            _monitor.Error += _monitor_Error;
        }

        public RegistrySystemWatcher(RegistryHive registryHive, string subKey, string name)
        {
            Name = name;

            // Any hive value outside these six cases leaves _regKey null, so Start later does
            // nothing.
            switch (registryHive)
            {
                case RegistryHive.LocalMachine:
                    _regKey = Registry.LocalMachine;
                    break;
                case RegistryHive.CurrentUser:
                    _regKey = Registry.CurrentUser;
                    break;
                case RegistryHive.Users:
                    _regKey = Registry.Users;
                    break;
                case RegistryHive.ClassesRoot:
                    _regKey = Registry.ClassesRoot;
                    break;
                case RegistryHive.CurrentConfig:
                    _regKey = Registry.CurrentConfig;
                    break;
                case RegistryHive.PerformanceData:
                    _regKey = Registry.PerformanceData;
                    break;
            }

            // OpenSubKey opens the key read-only and returns null for a missing path. The monitor
            // is built from hive and path separately, so it is created even when the key is null.
            _regKey = _openedKey = _regKey?.OpenSubKey(subKey);
            _monitor = new RegistryMonitor(registryHive, subKey);
            _monitor.RegChanged += _monitor_RegChanged;
            _monitor.Error += _monitor_Error;
        }

        public RegistrySystemWatcher(RegistryHive registryHive, string subKey)
        {
            switch (registryHive)
            {
                case RegistryHive.LocalMachine:
                    _regKey = Registry.LocalMachine;
                    break;
                case RegistryHive.CurrentUser:
                    _regKey = Registry.CurrentUser;
                    break;
                case RegistryHive.Users:
                    _regKey = Registry.Users;
                    break;
                case RegistryHive.ClassesRoot:
                    _regKey = Registry.ClassesRoot;
                    break;
                case RegistryHive.CurrentConfig:
                    _regKey = Registry.CurrentConfig;
                    break;
                case RegistryHive.PerformanceData:
                    _regKey = Registry.PerformanceData;
                    break;
            }

            // Same as the named hive constructor, but Name stays null.
            _regKey = _openedKey = _regKey?.OpenSubKey(subKey);
            _monitor = new RegistryMonitor(registryHive, subKey);
            _monitor.RegChanged += _monitor_RegChanged;
            _monitor.Error += _monitor_Error;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The snapshot is taken before the monitor starts, so the first change event already has a
        /// baseline to compare against.
        /// </summary>
        public void Start()
        {
            if (_monitor != null && _regKey != null)
            {
                _items = ReadRegistryItems(_regKey);
                _monitor.Start();
            }
        }

        #endregion

        #region Eventhandling

        /// <summary>
        /// The default value has an empty name and is skipped. A value whose GetValue returns null
        /// fails on ToString and is dropped by the empty catch. Non-string values are stored as
        /// their ToString text. Example: a key holding A="x" and an unnamed default "y" gives {A:
        /// "x"}.
        /// </summary>
        private Dictionary<string, string> ReadRegistryItems(RegistryKey regKey)
        {
            var items = new Dictionary<string, string>();

            if (regKey != null)
            {
                var strings = regKey.GetValueNames();
                if (strings.Length > 0)
                {
                    foreach (var item in strings)
                    {
                        if (!String.IsNullOrEmpty(item))
                        {
                            try
                            {
                                items.Add(item, regKey.GetValue(item).ToString());
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// The snapshot is kept; a later Start reads it afresh.
        /// </summary>
        public void Stop()
        {
            _monitor?.Stop();
        }

        private void _monitor_Error(object sender, ErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        /// <summary>
        /// Example: snapshot {A}, key now {A, B} raises NewRegistryItem for B only. Removed values
        /// or changed data raise no NewRegistryItem; they still cause ChangeRegistryItem with empty
        /// strings.
        /// </summary>
        private void _monitor_RegChanged(object sender, EventArgs e)
        {
            var readRegistryItems = ReadRegistryItems(_regKey);

            if (NewRegistryItem != null)
            {
                // A change before Start is reported as an error, and the snapshot is left null
                // because of the early return.
                if (_items == null)
                {
                    Error?.Invoke(this, new ErrorEventArgs(new NullReferenceException("Items are null")));
                    return;
                }

                if (readRegistryItems.Count > 0)
                {
                    foreach (var item in readRegistryItems)
                    {
                        if (!_items.ContainsKey(item.Key))
                        {
                            NewRegistryItem(this, item.Key, item.Value);
                        }
                    }
                }

                ChangeRegistryItem?.Invoke(this, "", "");
            }

            // The snapshot is replaced even with no subscribers, so a later listener compares
            // against the current state.
            _items = readRegistryItems;
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Stops and detaches the monitor and drops it, so a later Start does nothing. A subkey
        /// opened here is closed.
        /// </summary>
        public void Dispose()
        {
            _openedKey?.Close();
            if (_monitor != null)
            {
                _monitor.Stop();
                _monitor.RegChanged -= _monitor_RegChanged;
                _monitor.Error -= _monitor_Error;
                _monitor = null;
            }
        }
        #endregion
    }
}
