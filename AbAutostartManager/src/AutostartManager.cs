/*
 * Turns an application's start at logon on or off and reports whether it is on. On the version
 * that WindowsVersionInfo reports as Windows2000or2003or2008, it reads and writes a value named
 * after the application under the HKEY_LOCAL_MACHINE Run key. On every other version it uses a
 * scheduled task of the same name through ScheduleTask. The command comes from one of two
 * constructors: either an explicit path plus a parameter, or a directory from which appName +
 * ".exe" is built and given the argument -m. SyncAutostart adds an entry only when none exists and
 * removes one only when disabling.
 */
using System;


using Microsoft.Win32;

using AbCommons;


using System.IO;


namespace AbAutostartManager
{
    public class AutostartManager
    {
        /*
             * Entry registriert als HKEY_LOCAL_MACHINE
              */
        private const String RUN_REGKEY =
           "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// This is both the Run value name and the task name. Both constructors reject a trailing
        /// ".exe" because the -m path appends ".exe" itself, so "Foo.exe" would become
        /// "Foo.exe.exe".
        /// </summary>
        private readonly String _applicationName;


        /// <summary>
        /// With the three-argument constructor this holds the full path to run. With the
        /// two-argument constructor it holds only the directory that the executable name is joined
        /// to.
        /// </summary>
        private readonly String _executionPath;
        
        private readonly String _parameter;
        
        /// <summary>
        /// This is true only after the three-argument constructor. It decides whether
        /// _executionPath and _parameter are used as given, or the path is built from the directory
        /// and the name with the argument -m.
        /// </summary>
        private readonly bool ownParameter;

        public AutostartManager(String appName, String executionPath, String parameter)
        {
            
                ownParameter = true;
            

            if (appName.EndsWith(".exe"))
            {
                throw new ArgumentException("appName must not end with \".exe\".");
            }

            this._applicationName = appName;

            
            this._parameter = parameter;
            
            this._executionPath = executionPath;
        }

        public AutostartManager(String appName, String executionPath)
        {
            if (appName.EndsWith(".exe"))
            {
                throw new ArgumentException("appName must not end with \".exe\".");
            }

            this._applicationName = appName;
            // Only the directory is kept. For example, appName "Foo" with "C:\Tools\Setup.exe"
            // stores "C:\Tools", and enabling later runs "C:\Tools\Foo.exe -m". _parameter stays
            // null here.
            this._executionPath = System.IO.Path.GetDirectoryName(executionPath);
        }


        public Boolean AutostartEnabled
        {
            get
            {
                // This uses the same version split as SyncAutostart, so the state is read from the
                // store that SyncAutostart writes.
                if (WindowsVersionInfo.Version == WindowsVersion.Windows2000or2003or2008)
                {
                    return AutoStartEnabledXP(_applicationName);
                }
                else
                    return ScheduleTask.StaticJobIsScheduled(_applicationName);
            }
        }

        public void SyncAutostart(Boolean autostart)
        {
            // A SecurityException from either store is swallowed, so missing rights leave
            // autostart unchanged without telling the caller.
            try
            {
                if (WindowsVersionInfo.Version == WindowsVersion.Windows2000or2003or2008)
                {
                    SetStartupXP(_applicationName, autostart);
                    return;
                }

                // The state is read once. An existing task is only removed, never rewritten, so
                // enabling again does not update its path or parameters.
                Boolean enabledStatus = ScheduleTask.StaticJobIsScheduled(_applicationName);

                if (autostart == false)
                {
                    if (enabledStatus == true)
                    {

                        ScheduleTask.RemoveJobFromScheduler(_applicationName);
                    }


                }

                if (autostart == true && enabledStatus == false)
                {
                    ScheduleTask st;

                    if (this.ownParameter == true)
                    {
                        st = new ScheduleTask(_executionPath, _applicationName, _parameter);
                    }
                    else
                    {
                        String completeExecutionPath = Path.Combine(this._executionPath, this._applicationName + ".exe");

                        st = new ScheduleTask(completeExecutionPath, _applicationName, "-m");
                    }

                    st.CreateLogonTask();
                }




            }
            catch (System.Security.SecurityException)
            {


            }
        }



        /****************************
         * AutoStart unter Windows XP
         * *************************/

        private void SetStartupXP(String AppName, Boolean enable)
        {
            // The key is opened read-only to check for the value. A writable handle is opened only
            // when the value is missing, so an existing entry with a different command is left as
            // it is.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(RUN_REGKEY);
            if (enable)
            {
                if (rk != null)
                {
                    if (rk.GetValue(AppName) == null)
                    {

                        rk.Close();
                        rk = Registry.LocalMachine.OpenSubKey(RUN_REGKEY, true);

                        if (rk != null)
                        {
                            if (this.ownParameter == true)
                            {
                                // The registry value is the whole command line: the path and the
                                // parameter joined by one space, with no quoting.
                                rk.SetValue(AppName, this._executionPath + " " + this._parameter);
                                rk.Close();
                            }
                            else
                            {
                                String completeExecutionPath = Path.Combine(this._executionPath, this._applicationName + ".exe");

                                rk.SetValue(AppName, completeExecutionPath + " -m");
                                rk.Close();
                            }

                        }

                    }
                }
            }
            else
            {
                // Disabling needs no read. The read-only handle is closed and a writable one
                // opened, and DeleteValue with false does not throw when the value is absent.
                rk?.Close();
                rk = Registry.LocalMachine.OpenSubKey(RUN_REGKEY, true);
                if (rk != null)
                {
                    rk.DeleteValue(AppName, false);
                    rk.Close();
                }
            }
        }

        private Boolean AutoStartEnabledXP(String AppName)
        {
            // Enabled means only that a value with this name exists, whatever command it holds.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(RUN_REGKEY))
            {
                if (rk != null)
                {
                    if (rk.GetValue(AppName) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


    }
}
