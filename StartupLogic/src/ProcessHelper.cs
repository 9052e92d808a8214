using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace StartupLogic
{
    public static class ProcessHelper
    {
        /// <summary>
        /// determines if a process is running based on path to file
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsProcessRunning(string processName, string path)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processName");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            
            // GetProcessesByName takes the name without ".exe". Processes with the same name are
            // told apart by the full path of their main module, compared without regard to case.
            List<Process> pList = new List<Process>(Process.GetProcessesByName(processName));

           
            if (pList.Count > 0)
            {
                foreach (Process pProcess in pList)
                {
                    if (pProcess != null)
                    {

                        // reading the module throws for a process you don't have sufficient access to
                        // (another user's, elevated, other bitness): that one is not ours and is skipped.
                        string processFilePath;
                        try { processFilePath = pProcess.MainModule.FileName; }
                        catch (Exception) { continue; }

                        if (!string.IsNullOrEmpty(processFilePath) && processFilePath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// start a process based on a path to a file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static bool StartProcess(string path, string arguments)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            // Arguments are applied only when they are not empty. Otherwise the path alone is
            // started.
            ProcessStartInfo pProcessStartInfo = new ProcessStartInfo(path);
            Process pProcess = new Process();

            if (!string.IsNullOrEmpty(arguments))
            {
                pProcessStartInfo = new ProcessStartInfo(path, arguments);
            }

            pProcess.StartInfo = pProcessStartInfo;


            return pProcess.Start();
        }
        /// <summary>
        /// stop a process based on path to file
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool StopProcess(string processName, string path)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processName");
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            List<Process> pList = new List<Process>(Process.GetProcessesByName(processName));

            if (pList.Count > 0)
            {
                foreach (Process pProcess in pList)
                {
                    if (pProcess != null)
                    {
                        // reading the module throws for a process you don't have sufficient access to
                        // (another user's, elevated, other bitness): that one is not ours and is skipped.
                        string processFilePath;
                        try { processFilePath = pProcess.MainModule.FileName; }
                        catch (Exception) { continue; }

                        if (!string.IsNullOrEmpty(processFilePath) && processFilePath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (pProcess.MainWindowHandle != IntPtr.Zero)
                            {
                                pProcess.CloseMainWindow();

                                if (pProcess.WaitForExit(5000))
                                {
                                    return true;
                                }
                            }

                            pProcess.Kill();
                            return pProcess.WaitForExit(5000);
                        }
                    }
                }
            }

            return true;
        }
    }
}
