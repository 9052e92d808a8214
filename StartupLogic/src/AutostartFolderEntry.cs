using System;
using System.IO;
using System.Linq;

namespace StartupLogic
{
    /// <summary>
    /// Item from the startup folder. It can be a shortcut link or a normal file
    /// </summary>
    public class AutostartFolderEntry : AutostartEntry
    {
        private string _pathofShortcut = string.Empty;

        /// <summary>
        /// Initial constructor for serialization
        /// </summary>
        public AutostartFolderEntry()
        {
        }

        /// <summary>
        /// Constructor of a new autostart item with parameters
        /// </summary>
        /// <param name="type"></param>
        /// <param name="autostart"></param>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="arguments"></param>
        /// <param name="pathToShortcut">SHOULD BE A SHORCUT PATH</param>
        /// <param name="isNotALink"></param>
        public AutostartFolderEntry(AutorunType type, bool autostart, string name, string path, string arguments, string pathToShortcut, bool isNotALink)
        {
            IsNotALink = isNotALink;
            AutorunType = type;
            // The shortcut path is set before Path and the other values, as the entry depends on
            // it being there first.
            PathToShortcut = pathToShortcut; // shortcut path must be initialized firstly, then the path
            Name = name;
            Path = path;
            Arguments = arguments;

            // Only the two autorun types for the startup folder are accepted; any other type
            // throws before Status is set.
            if (type == AutorunType.AllUsersAutorun)
            {
                StartUser = StartUser.AllUsers;
            }
            else if (type == AutorunType.UserAutorun)
            {
                StartUser = StartUser.ActualUser;
            }
            else
            {
                throw new ArgumentException("Invalid AutoRunType parameter. Parameter value: " + type + ". Valid paratmeters: allUsersAutorun or UserAutorun");
            }

            if (autostart)
            {
                Status = StartupLogic.Status.Active;
            }
            else
            {
                Status = StartupLogic.Status.Deactive;
            }
        }

        /// <summary>
        /// Path to shortcut file. 
        /// </summary>
        public string PathToShortcut
        {
            get { return _pathofShortcut; }
            set { _pathofShortcut = value; }
        }

        /// <summary>
        /// Moves shortcut to disabled folder
        /// It keeps link of shortcut 
        /// </summary>
        public override void ChangeStatus(StartupLogic.Status status)
        {
            //same status do nothing
            if (status == Status)
            {
                return;
            }

            string folderPath = null;

            //change autostart folder for enable/disable autostart
            //shortcut will be moved from startup folder to backupfolder
            if (status == StartupLogic.Status.Active)
            {
                // true selects the live startup folder and false the disabled folder for the same
                // autorun type.
                folderPath = FolderPathOfItem(AutorunType, true);
            }
            else if (status == StartupLogic.Status.Deactive)
            {
                folderPath = FolderPathOfItem(AutorunType, false);
            }
            else
            {
                // Only Active and Deactive can be expressed by moving the shortcut; any other
                // status is refused.
                throw new InvalidOperationException(status.ToString() + " is incompatible operation to change status of file startup entry");
            }

            string shortcutName = System.IO.Path.GetFileName(PathToShortcut);

            if (!string.IsNullOrEmpty(folderPath) && !string.IsNullOrEmpty(shortcutName))
            {
                //first create a directory->when it is first backup
                if (status == StartupLogic.Status.Deactive)
                {
                    // The disabled folder may not exist yet the first time an entry is switched
                    // off, so it is created before the move.
                    CreateAutorunsDisabledFolder(folderPath);
                }

                //move shortcut
                folderPath = System.IO.Path.Combine(folderPath, shortcutName);
                // A shortcut that is already missing is not an error: the entry is still
                // retargeted to the new folder and its status changes.
                if (System.IO.File.Exists(PathToShortcut))
                {
                    System.IO.File.Move(PathToShortcut, folderPath);
                }
                // PathToShortcut and Status are updated only when both the folder and the file
                // name are known; otherwise the entry keeps its old status silently.
                PathToShortcut = folderPath;
                Status = status;
            }
        }

        /// <summary>
        /// Move shortcut to different folder
        /// </summary>
        /// <param name="startUser"></param>
        public override void ChangeStartUser(StartUser startUser)
        {
            //same startuser - so do nothing
            if (StartUser == startUser)
            {
                return;
            }

            string changeableFolder = null;
            AutorunType type;

            //SetCorrectAutorunType and folderPath
            if (startUser == StartupLogic.StartUser.AllUsers)
            {
                type = AutorunType.AllUsersAutorun;

                //pass with the status on active value..
                changeableFolder = FolderPathOfItem(type, Status == StartupLogic.Status.Active);
            }
            else
            {
                type = AutorunType.UserAutorun;
                changeableFolder = FolderPathOfItem(type, Status == StartupLogic.Status.Active);
            }

            //status is hold on the old value of it

            //shortcut name
            string nameOfShortcut = System.IO.Path.GetFileName(PathToShortcut);

            if (!string.IsNullOrEmpty(changeableFolder) && !string.IsNullOrEmpty(nameOfShortcut))
            {
                //first create a directory->when it is first backup
                if (Status == StartupLogic.Status.Deactive)
                {
                    // The disabled folder of the target user may not exist yet, so it is created
                    // before the move.
                    CreateAutorunsDisabledFolder(changeableFolder);
                }

                //move shortcut
                changeableFolder = System.IO.Path.Combine(changeableFolder, nameOfShortcut);

                // Unlike ChangeStatus there is no existence check, so a missing shortcut makes
                // File.Move throw and the entry keeps its user, type and shortcut path.
                System.IO.File.Move(PathToShortcut, changeableFolder);
                PathToShortcut = changeableFolder;

                AutorunType = type;
                StartUser = startUser;
            }
        }

        /// <summary>
        /// Writes the shortcut at PathToShortcut, or as Name.lnk in the folder of the type and status.
        /// </summary>
        public override void Create()
        {
            if (string.IsNullOrEmpty(PathToShortcut))
                PathToShortcut = System.IO.Path.Combine(FolderPathOfItem(AutorunType, Status != StartupLogic.Status.Deactive), Name + ".lnk");
            if (Status == StartupLogic.Status.Deactive)
                CreateAutorunsDisabledFolder(System.IO.Path.GetDirectoryName(PathToShortcut));
            Shortcut shortcut = new Shortcut(Path);
            if (!string.IsNullOrEmpty(Arguments))
                shortcut.Arguments = Arguments;
            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(Path);
            shortcut.Save(PathToShortcut);
        }

        /// <summary>
        /// Reads a file of a startup folder as the listing does: a shortcut gives its target and
        /// arguments, any other file stands for itself.
        /// </summary>
        public static OneResult<IAutostartEntry> FromFile(string file, AutorunType type, bool active)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(file);
            if (System.IO.Path.GetExtension(file).Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                Shortcut shortcut = new Shortcut();
                shortcut.Load(file);
                return new OneResult<IAutostartEntry>(new AutostartFolderEntry(type, active, name, shortcut.Path, shortcut.Arguments, file, false));
            }
            return new OneResult<IAutostartEntry>(new AutostartFolderEntry(type, active, name, file, string.Empty, file, true));
        }

        /// <summary>
        /// Remove shortcut
        /// </summary>
        public override void Delete()
        {
            //remove shortcut
            if (!string.IsNullOrEmpty(PathToShortcut) && File.Exists(PathToShortcut))
            {
                File.Delete(PathToShortcut);
            }
        }

        /// <summary>
        /// Create a new startup folder entry with its shortcut
        /// </summary>
        /// <returns></returns>
        public static AutostartEntry CreateEntry(StartUser user, string path, string parameter, string name)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Paths of file doesn't exist.");
            }

            if (string.IsNullOrEmpty(name))
            {
                // With no name given, the file name without its extension is used, e.g.
                // "C:\Tools\app.exe" gives "app".
                name = System.IO.Path.GetFileNameWithoutExtension(path);
            }

            AutorunType autoruntype = AutorunType.UserAutorun;
            if (user == StartUser.AllUsers)
            {
                autoruntype = AutorunType.AllUsersAutorun;
            }

            //path of folder
            string folderPath = FolderPathOfItem(autoruntype, true);

            if (string.IsNullOrEmpty(folderPath))
            {
                throw new Exception("Path of folder is empty");
            }

            // The name becomes the shortcut file name, so an existing shortcut with the same name
            // in that folder is overwritten when saved.
            folderPath = System.IO.Path.Combine(folderPath, name + ".lnk");
            Shortcut shortcut = new Shortcut(path);
            if (!string.IsNullOrEmpty(parameter))
            {
                shortcut.Arguments = parameter;
            }
            // Without a working directory the program would start in whatever directory the shell
            // uses at sign-in and could miss files kept next to it.
            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(path); //IMPORTANT TO WORK CORRECTLY

            shortcut.Save(folderPath);

            // A newly created entry is always active, belongs to the chosen user and is a link.
            AutostartFolderEntry newEntry = new AutostartFolderEntry(autoruntype, true, name, path, parameter, folderPath, false);

            return newEntry;
        }

        /// <summary>
        /// Restore changes which have been done
        /// Only status and startUser is changeable
        /// </summary>
        /// <param name="backup"></param>
        /// <returns>always true</returns>
        public override bool RestoreChanges(AutostartEntry backup)
        {
            //checking
            if (backup != null)
            {
                if (backup.Status != Status)
                {
                    // Status is restored before StartUser so that ChangeStartUser picks the active
                    // or disabled folder that matches the restored status.
                    ChangeStatus(backup.Status);
                }

                if (backup.StartUser != StartUser)
                {
                    ChangeStartUser(backup.StartUser);
                }
            }

            // Always true, even when backup is null.
            return true;
        }

        /// <summary>
        /// Creates a new autostart item of this object.
        /// </summary>
        /// <returns>Clone of this object</returns>
        public override AutostartEntry Clone()
        {
            AutostartFolderEntry clone = new AutostartFolderEntry(
                this.AutorunType,
                this.Status == StartupLogic.Status.Active ? true : (this.Status == StartupLogic.Status.Delayed ? true : false),
                Name,
                Path,
                Arguments,
                PathToShortcut,
                IsNotALink);
            return clone;
        }

        /// <summary>
        /// Move it in the folder of startup application.
        /// 
        /// Only file entry can use this option.
        /// Directory is moved in the same folder as it is in now..
        /// </summary>
        /// <param name="destinationFolder"></param>
        public void SolveExeProblem(string destinationFolder)
        {
            // Only a plain file sitting directly in the startup folder has Path equal to
            // PathToShortcut; a linked entry never matches, so nothing is moved for it.
            if (Path.Equals(PathToShortcut))
            {
                //create application folder
                string newFolderPath = System.IO.Path.Combine(destinationFolder, Name);
                if (!string.IsNullOrEmpty(newFolderPath))
                {
                    if (!Directory.Exists(newFolderPath))
                    {
                        Directory.CreateDirectory(newFolderPath);
                    }

                    //check again if it was created not for any reason
                    if (!Directory.Exists(newFolderPath))
                    {
                        // If the per-application folder still does not exist after the create
                        // attempt, the file goes straight into destinationFolder instead.
                        newFolderPath = destinationFolder;
                    }

                    //move the file_name
                    string fileName = System.IO.Path.GetFileName(Path); //name of application exe
                    if (File.Exists(Path) && !string.IsNullOrEmpty(fileName))
                    {
                        //set path on new exe path
                        newFolderPath = System.IO.Path.Combine(newFolderPath, fileName);

                        //move
                        File.Move(Path, newFolderPath);

                        Shortcut shortcut = new Shortcut(newFolderPath);
                        shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(newFolderPath); //IMPORTANT TO WORK CORRECTLY

                        //save pathoshortcut
                        string pathtoshortcut = System.IO.Path.GetFileNameWithoutExtension(Path) + ".lnk";
                        string folderPath = System.IO.Path.GetDirectoryName(PathToShortcut);
                        if (folderPath != null)
                        {
                            pathtoshortcut = System.IO.Path.Combine(folderPath, pathtoshortcut);
                        }

                        shortcut.Save(pathtoshortcut);

                        PathToShortcut = pathtoshortcut;

                        // Path is updated only after the file is moved and the link saved, so a
                        // failed move leaves the entry pointing at the original file.
                        Path = newFolderPath;
                        IsNotALink = false;
                    }
                }
            }
        }
    }
}
