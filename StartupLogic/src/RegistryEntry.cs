/*
 * Represents an autostart entry stored as a registry value and keeps the registry in step with the
 * entry's status and start user. GetPathAndArguments splits a raw command line, read from the
 * registry or a .reg export, into an executable path and arguments. It tries a quoted existing
 * file, then the whole string as a file, then a walk over a drive-rooted prefix, and finally the
 * FindPath and SearchPath heuristics. Status and start-user changes write the value at its new
 * location before removing it from the old one. Types that IsSpecial reports are stored as names
 * in one space-separated value and go through AddStringToIcon and DeleteStringFromIcon instead of
 * AddData and RemoveData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;

namespace StartupLogic {
   public class RegistryEntry : AutostartEntry {
      /// <summary>
      /// Parameterless constructor for XML serialization
      /// </summary>
      public RegistryEntry() {
      }

      /// <summary>
      /// Any autostart value other than true gives Deactive. StartUser follows from whether the
      /// type is in OneUserAutorunType. The path is split so that Path holds the executable and
      /// Arguments holds the rest.
      /// </summary>
      public RegistryEntry(AutorunType type, bool autostart, string name, string path) {
         this.AutorunType = type;

         if (autostart) {
            this.Status = Status.Active;
         } else {
            this.Status = Status.Deactive;
         }

         if (OneUserAutorunType.Contains(type)) {
            this.StartUser = StartUser.ActualUser;
         } else {
            this.StartUser = StartUser.AllUsers;
         }

         this.Name = name;

         string newPath, arguments;
         GetPathAndArguments(path, out newPath, out arguments);
         this.Path = newPath;
         this.Arguments = arguments;
      }

      /// <summary>
      /// Both outputs start empty and stay empty for a null or empty path. The first test that
      /// succeeds returns. For example, with the file present, the input "C:\A B\x.exe" -min gives
      /// newPath C:\A B\x.exe and arguments -min.
      /// </summary>
      public static void GetPathAndArguments(string path, out string newPath, out string arguments) {
         newPath = string.Empty;
         arguments = string.Empty;

         if (!string.IsNullOrEmpty(path)) {
            string commandLine = path;
            bool quotationMarks = path[0] == '\"';
            if (quotationMarks) {
               // From here on, commandLine has no opening quote, so the quote indices below count
               // from the character after it.
               commandLine = path.Substring(1);
               int second_quotation = commandLine.IndexOf('\"', 0);
               if (second_quotation > -1) {
                  string exePath = commandLine.Substring(0, second_quotation);
                  if (File.Exists(exePath)) {
                     newPath = exePath;
                     if (path.Length > (second_quotation + 1)) {
                        // Only spaces are trimmed, so tabs or other whitespace around the
                        // arguments stay in place.
                        arguments = commandLine.Substring(second_quotation + 1).Trim(' ');
                     }
                     return;
                  } else {
                     // The quoted part is not an existing file. If the string still ends in a
                     // quote and an odd number of quotes remains after the opening one was
                     // removed, that last quote has no partner and is cut off before the file
                     // checks below. An even count keeps it.
                     if( commandLine.EndsWith("\"")) {
                        int remainingCountOfOddQuotes = commandLine.Count(IsQuote) % 2;
                        if( remainingCountOfOddQuotes != 0 ) {
                           commandLine = commandLine.Substring(0, commandLine.Length - 1); 
                        }
                     }
                  }
               }
            }

            // quotes are optional, check if exe exists...
            if (File.Exists(commandLine)) {
               newPath = commandLine;
               return;
            }

            // Split args to find exe file...
            int index = commandLine.IndexOf(" ", 0, StringComparison.InvariantCultureIgnoreCase); // find first space.

            if (index > -1) {
               string root = commandLine.Substring(0, index);
               // find first directory...
               if (root.Length == 2 && root.EndsWith(":") && Char.IsLetter(root[0])) {
                  int newIndex; // no quotes...
                  while (true) {
                     // Each round extends root to the next space, including that space. The walk
                     // stops at the first prefix that is not an existing directory. FindPath then
                     // receives the previous space index, the last one that passed.
                     newIndex = commandLine.IndexOf(" ", index + 1, StringComparison.InvariantCultureIgnoreCase);
                     if (newIndex > -1) {
                        root = commandLine.Substring(0, newIndex + 1);
                        if (!Directory.Exists(root)) {
                           // Check...
                           FindPath(commandLine, index, out newPath, out arguments);
                           if (!string.IsNullOrEmpty(newPath)) {
                              return;
                           } else {
                              // The quote-based FindPath found nothing, so the .dll/.exe split
                              // decides.
                              SearchPath(commandLine, out newPath, out arguments);
                              return;
                           }
                        }
                        index = newIndex;
                     } else {
                        // No further space exists, so the same two fallbacks run from the last
                        // space reached.
                        FindPath(commandLine, index, out newPath, out arguments);
                        if (!string.IsNullOrEmpty(newPath)) {
                           return;
                        } else {
                           SearchPath(commandLine, out newPath, out arguments);
                           return;
                        }
                     }
                  }
               } else {
                  FindPath(commandLine, out newPath, out arguments);
                  return;
               }
            } else {
               FindPath(commandLine, out newPath, out arguments);
            }
         }
      }

      /// <summary>
      /// This overload is used when there is no space or no bare drive token. A string without the
      /// rundll32Path prefix goes on to SearchPath unchanged.
      /// </summary>
      private static void FindPath(string commandLine, out string path, out string arguments) {
         // rundll32Path is matched case-insensitively as a prefix. On a match, the rest of the
         // string, trimmed of spaces, becomes the arguments.
         string root = rundll32Path;
         if (commandLine.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {
            path = root;
            arguments = commandLine.Substring(root.Length);
            arguments = arguments.Trim(' ');
            return;
         }
         SearchPath(commandLine, out path, out arguments);
      }

      /// <summary>
      /// Splits after the first ".dll", or else the first ".exe", matched ignoring case, keeping
      /// the extension in path and putting the space-trimmed rest in arguments. For example,
      /// shell32.dll,3 gives path shell32.dll and arguments ,3. When neither split applies, the
      /// whole string is the path and arguments stays empty.
      /// </summary>
      private static void SearchPath(string commandLine, out string path, out string arguments) {
         path = string.Empty;
         arguments = string.Empty;
         if (!string.IsNullOrEmpty(commandLine)) {
            string checkPath = commandLine;
            // try first: '.dll' (*.dll,3 | *.dll,-3)
            int index = checkPath.IndexOf(".dll", StringComparison.InvariantCultureIgnoreCase);
            // The extension must not end the string. A bare x.dll therefore falls through to the
            // .exe test and then to the whole-string result.
            if (index > -1 && index + 4 != checkPath.Length) {
               path = checkPath.Substring(0, index + 4);
               arguments = checkPath.Substring(index + 4);
               arguments = arguments.Trim(' ');
               return;
            }
            // second try: '.exe' (*.exe -Service)
            int index2 = checkPath.IndexOf(".exe", StringComparison.InvariantCultureIgnoreCase);
                if (index2 > -1 && index2 + 4 != checkPath.Length) {
                    path = checkPath.Substring(0, index2 + 4);
                    arguments = checkPath.Substring(index2 + 4);
                    arguments = arguments.Trim(' ');
                    return;
            }
                
                // Neither extension is followed by more text, so the whole command line becomes
                // the path with empty arguments.
                path = checkPath;
            // last try: only exepath
         }
      }

      /// <summary>
      /// Looks for a quote after start. With none, both outputs stay empty, and callers treat that
      /// as failure and fall back to SearchPath. With a quote but no space after it, the whole
      /// string is the path.
      /// </summary>
      private static void FindPath(string p, int start, out string newPath, out string arguments) {
         newPath = string.Empty;
         arguments = string.Empty;
         int index = p.IndexOf("\"", start + 1, StringComparison.InvariantCultureIgnoreCase);
         if (index > -1) {
            int newIndex = p.IndexOf(" ", index, StringComparison.InvariantCultureIgnoreCase);
            if (newIndex > -1) {
               int last = index;
               int tempindex = newIndex;
               // Tries prefixes ending just before successive spaces as file paths, starting at
               // the first space after the quote. The first prefix that exists wins, and its
               // arguments are everything after that space, untrimmed.
               do {
                  string fPath = p.Substring(0, tempindex);
                  if (File.Exists(fPath)) {
                     newPath = fPath;
                     if (p.Length > (tempindex + 1)) {
                        arguments = p.Substring(tempindex + 1);
                     }
                     return;
                  }
                  // get 1. return; otherwise 2...
                  last = p.IndexOf("\"", last + 1, StringComparison.InvariantCultureIgnoreCase);
                  if (last > -1) {
                     tempindex = p.IndexOf(" ", tempindex + 1, StringComparison.InvariantCultureIgnoreCase);
                  } else {
                     break;
                  }
               } while (tempindex > -1);
               // No prefix was an existing file, so the text up to the first space after the quote
               // is used, minus a trailing quote, and the rest becomes the arguments.
               newPath = p.Substring(0, newIndex);
               if (newPath.EndsWith("\"")) {
                  newPath = newPath.Substring(0, newPath.Length - 1);
               }
               if (p.Length > (newIndex + 1)) {
                  arguments = p.Substring(newIndex + 1);
               }
               return;
            } else {
               newPath = p;
            }
         }
      }

      [DllImport("shell32.dll", SetLastError = true)]
      static extern IntPtr CommandLineToArgvW(
          [MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);


      /// <summary>
      /// Splits a command line with the shell's own argument rules. argc string pointers are read
      /// from the returned array, one pointer width apart. A zero result throws Win32Exception,
      /// which takes the last error recorded because SetLastError is set. The native array is freed
      /// in the finally block even when reading throws.
      /// </summary>
      public static string[] CommandLineToArgs(string commandLine) {
         int argc;
         var argv = CommandLineToArgvW(commandLine, out argc);
         if (argv == IntPtr.Zero)
            throw new Win32Exception();
         try {
            var args = new string[argc];
            for (var i = 0; i < args.Length; i++) {
               var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
               args[i] = Marshal.PtrToStringUni(p);
            }
            return args;
         } finally {
            Marshal.FreeHGlobal(argv);
         }

      }

      /// <summary>
      /// Delayed is rejected with NotAllowed, and an unchanged status returns without touching the
      /// registry. Status is assigned only after the move succeeds, so a throwing registry call
      /// leaves the property as it was.
      /// </summary>
      public override void ChangeStatus(Status status) {
         if (status == Status.Delayed) {
            throw new ApplicationException(NotAllowed);
         }
         if (Status == status) {
            return;
         }

         if (IsSpecial(AutorunType)) {
            ChangeSpecialStatus(AutorunType, Name, status == Status.Active);
         } else {
            ChangeUserStatus(AutorunType, Name, ParameterPath, status == Status.Active);
         }

         Status = status;
      }

      /// <summary>
      /// If the requested user is already the one the current type implies, only the property is
      /// set. Otherwise RegistryUserChangeKey supplies the counterpart type, and the value is moved
      /// there from the old location.
      /// </summary>
      public override void ChangeStartUser(StartUser startUser) {
         if (startUser == StartUser) {
            return;
         }
         bool isForUser = OneUserAutorunType.Contains(AutorunType);
         if (isForUser && startUser == StartUser.ActualUser) {
            StartUser = StartUser.ActualUser;
         } else if (!isForUser && startUser == StartUser.AllUsers) {
            StartUser = StartUser.AllUsers;
         } else {
            AutorunType type = RegistryUserChangeKey[AutorunType];
            if (IsSpecial(AutorunType)) {
               ChangeSpecialUserUser(AutorunType, type, Path, Status == Status.Active);
            } else {
               ChangeUserUser(AutorunType, type, Name, ParameterPath, Status == Status.Active);
            }
            StartUser = startUser;
            // Change AutorunType after Update because of the old key
            this.AutorunType = type;
         }
      }

      /// <summary>
      /// Restores status first, then start user. A null backup changes nothing, and the method
      /// returns true whenever it finishes without an exception.
      /// </summary>
      public override bool RestoreChanges(AutostartEntry backup) {
         if (backup != null) {
            if (backup.Status != Status) {
               ChangeStatus(backup.Status);
            }
            if (backup.StartUser != StartUser) {
               ChangeStartUser(backup.StartUser);
            }
         }
         return true;
      }

      public override void Create() {
         // Any status other than Deactive, Delayed included, is written to the active location.
         bool active = Status != Status.Deactive;
         if (IsSpecial(AutorunType)) {
            AddStringToIcon(RootKeyOfItem(AutorunType), RegistryPathOfItem(AutorunType, active), RegistryValueOfItem(AutorunType), Name);
         } else {
            AddData(RootKeyOfItem(AutorunType), RegistryPathOfItem(AutorunType, active), Name, ParameterPath);
         }
      }

      /// <summary>
      /// Reads the first value of a Run key from a registry export (.reg): the key names the
      /// type, the value name and data the entry.
      /// </summary>
      public static OneResult<IAutostartEntry> FromFile(string file) {
         // type is recomputed at every section header. A value line is used only while the latest
         // header matched a non-special type whose active path equals the key text after its first
         // backslash. Per-user types are considered for HKEY_CURRENT_USER and the other types for
         // any other hive.
         AutorunType? type = null;
         foreach (string line in File.ReadAllLines(file)) {
            string text = line.Trim();
            if (text.StartsWith("[")) {
               string key = text.Trim('[', ']');
               int root = key.IndexOf('\\');
               bool user = key.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase);
               type = Enum.GetValues(typeof(AutorunType)).Cast<AutorunType>().Where(t => OneUserAutorunType.Contains(t) == user && !IsSpecial(t))
                  .Cast<AutorunType?>().FirstOrDefault(t => string.Equals(RegistryPathOfItem(t.Value, true), key.Substring(root + 1), StringComparison.OrdinalIgnoreCase));
            } else if (type != null && text.StartsWith("\"") && text.Contains("\"=\"")) {
               int separator = text.IndexOf("\"=\"");
               // Removes the trailing quote and undoes the .reg escapes. For example,
               // "App"="\"C:\\a.exe\" -x" gives name App and data "C:\a.exe" -x, which the
               // constructor then splits.
               string data = text.Substring(separator + 3).TrimEnd('"').Replace("\\\\", "\\").Replace("\\\"", "\"");
               return new OneResult<IAutostartEntry>(new RegistryEntry(type.Value, true, text.Substring(1, separator - 1), data));
            }
         }
         return new OneResult<IAutostartEntry>(null);
      }

      /// <summary>
      /// Deletes from the location that matches the current status, active or inactive.
      /// </summary>
      public override void Delete() {
         if (IsSpecial(AutorunType)) {
            DeleteSpecial(AutorunType, Status == Status.Active, Name);
         } else {
            DeleteUser(AutorunType, Status == Status.Active, Name);
         }
      }

      /// <summary>
      /// Delayed counts as active here. The clone re-splits ParameterPath through the constructor
      /// instead of copying Path and Arguments.
      /// </summary>
      public override AutostartEntry Clone() {
         RegistryEntry reg = new RegistryEntry(this.AutorunType, (this.Status == Status.Active || this.Status == Status.Delayed),
            this.Name, ParameterPath);
         return reg;
      }

      /// <summary>
      /// Writes the new value before removing the old one, so a failing write leaves the old value
      /// in place.
      /// </summary>
      private void ChangeUserUser(AutorunType typeold, AutorunType typenew, string name, string path, bool active) {
         RegistryKey krold = RegistryEntry.RootKeyOfItem(typeold);
         RegistryKey krnew = RegistryEntry.RootKeyOfItem(typenew);
         String rold = RegistryEntry.RegistryPathOfItem(typeold, active);
         String rnew = RegistryEntry.RegistryPathOfItem(typenew, active);
         AddData(krnew, rnew, name, path);
         RemoveData(krold, rold, name);
      }

      /// <summary>
      /// The root key stays the same, and only the active and inactive paths swap.
      /// </summary>
      private void ChangeUserStatus(AutorunType type, string name, string path, bool active) {
         RegistryKey kr = RegistryEntry.RootKeyOfItem(type);
         String rold = RegistryEntry.RegistryPathOfItem(type, !active);
         String rnew = RegistryEntry.RegistryPathOfItem(type, active);
         AddData(kr, rnew, name, path);
         RemoveData(kr, rold, name);
      }

      private static void AddData(RegistryKey kr, string r, string keyValue, string data) {
         // CreateSubKey opens the key or creates it, and an existing value of the same name is
         // overwritten.
         RegistryKey rkey = kr.CreateSubKey(r, RegistryKeyPermissionCheck.ReadWriteSubTree);
         rkey.SetValue(keyValue, data);
      }

      private static void RemoveData(RegistryKey kr, string r, string keyValue) {
         // Opening through CreateSubKey creates the key if it is absent. DeleteValue with false
         // does not throw when the value is missing.
         RegistryKey rkey = kr.CreateSubKey(r, RegistryKeyPermissionCheck.ReadWriteSubTree);
         rkey.DeleteValue(keyValue, false);
      }

      /// <summary>
      /// These four types keep their entries as names inside one shared value, not as one value per
      /// entry.
      /// </summary>
      private static bool IsSpecial(AutorunType type) {
         return AutorunType.UserSpecialRun == type || AutorunType.UserSpecialLoad == type ||
            AutorunType.LocalSpecialRun == type || AutorunType.LocalSpecialLoad == type;
      }

      private void DeleteSpecial(AutorunType type, bool active, string name) {
         RegistryKey kr = RegistryEntry.RootKeyOfItem(type);
         String rold = RegistryEntry.RegistryPathOfItem(type, active);
         string value = RegistryEntry.RegistryValueOfItem(type);
         DeleteStringFromIcon(kr, rold, value, name);
      }

      /// <summary>
      /// Adds the name to the counterpart type's list before deleting it from the old list.
      /// </summary>
      private void ChangeSpecialUserUser(AutorunType typeold, AutorunType typenew, string path, bool active) {
         RegistryKey krold = RegistryEntry.RootKeyOfItem(typeold);
         RegistryKey krnew = RegistryEntry.RootKeyOfItem(typenew);
         String rold = RegistryEntry.RegistryPathOfItem(typeold, active);
         String rnew = RegistryEntry.RegistryPathOfItem(typenew, active);
         string oldicon = RegistryEntry.RegistryValueOfItem(typeold);
         string iconname = RegistryEntry.RegistryValueOfItem(typenew);
         AddStringToIcon(krnew, rnew, iconname, path);
         DeleteStringFromIcon(krold, rold, oldicon, path);
      }

      private void ChangeSpecialStatus(AutorunType type, string name, bool active) {
         RegistryKey kr = RegistryEntry.RootKeyOfItem(type);
         String rold = RegistryEntry.RegistryPathOfItem(type, !active);
         String rnew = RegistryEntry.RegistryPathOfItem(type, active);
         string iconname = RegistryEntry.RegistryValueOfItem(type);
         AddStringToIcon(kr, rnew, iconname, name);
         DeleteStringFromIcon(kr, rold, iconname, name);
      }

      /// <summary>
      /// Treats the value as a space-separated list and appends only names not already present, so
      /// a repeated add writes nothing. A missing value reads as empty, which splits into one empty
      /// item, so the first add stores " a.exe" with a leading space.
      /// </summary>
      private static void AddStringToIcon(RegistryKey kr, string r, string iconname, string path) {
         RegistryKey rkey = kr.CreateSubKey(r, RegistryKeyPermissionCheck.ReadWriteSubTree);
         string icons = (string)rkey.GetValue(iconname, string.Empty);
         List<string> tmpProperty = new List<string>(icons.Split(' '));
         if (!tmpProperty.Contains(path)) {
            tmpProperty.Add(path);
            path = string.Join(" ", tmpProperty.ToArray());
            rkey.SetValue(iconname, path);
         }
      }

      /// <summary>
      /// Removes only the first matching item, and nothing is written when the name is absent.
      /// </summary>
      private static void DeleteStringFromIcon(RegistryKey kr, string r, string iconname, string path) {
         RegistryKey rkey = kr.CreateSubKey(r, RegistryKeyPermissionCheck.ReadWriteSubTree);
         string icons = (string)rkey.GetValue(iconname, string.Empty);
         List<string> tmpProperty = new List<string>(icons.Split(' '));
         if (tmpProperty.Contains(path)) {
            tmpProperty.Remove(path);
            path = string.Join(" ", tmpProperty.ToArray());
            rkey.SetValue(iconname, path);
         }
      }

      private void DeleteUser(AutorunType type, bool active, string name) {
         RegistryKey kr = RegistryEntry.RootKeyOfItem(type);
         string r = RegistryEntry.RegistryPathOfItem(type, active);
         RemoveData(kr, r, name);
      }

      private static bool IsQuote(char character) {
         return character == '\"';
      }

      /// <summary>
      /// Writes a new active Run value and returns an entry for it. AllUsers selects LocalRun, and
      /// any other user selects UserRun. An empty name falls back to the file name without
      /// extension. With a parameter, the stored data becomes the quoted path, a space and the
      /// parameter; for example, C:\a b\x.exe with -q gives "C:\a b\x.exe" -q. If no key or path is
      /// found, nothing is written, but an entry is still returned.
      /// </summary>
      public static AutostartEntry CreateEntry(StartUser user, string path, string parameter, string name) {
         if (string.IsNullOrEmpty(path)) {
            throw new ArgumentException("path");
         }
         if (string.IsNullOrEmpty(name)) {
            name = System.IO.Path.GetFileNameWithoutExtension(path);
         }

         AutorunType type = AutorunType.UserRun;
         if (user == StartUser.AllUsers) {
            type = AutorunType.LocalRun;
         }

         RegistryKey kr = RegistryEntry.RootKeyOfItem(type);
         String r = RegistryEntry.RegistryPathOfItem(type, true);
         if (kr != null && !string.IsNullOrEmpty(r)) {
            // Append argument
            if (!string.IsNullOrEmpty(parameter)) {
               path = "\"" + path + "\" " + parameter;
            }
            AddData(kr, r, name, path);
         }

         RegistryEntry reg = new RegistryEntry(type, true, name, path);
         return reg;
      }
   }
}
