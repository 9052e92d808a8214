/*
 * Wraps one AutostartEntry for WPF data binding. Most properties read and write straight through
 * to the entry, and the setters raise PropertyChanged both for the property itself and for any
 * property derived from it. Comments are kept in CommentManager, keyed by the entry's name, and
 * are loaded once at construction. The icon is fetched lazily through IconHelper and cached until
 * Path changes.
 */
using System;
using System.Windows.Media;
using StartupLogic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace StartupStarLogic
{
    public class ItemModel : IEquatable<AutostartEntry>, IEquatable<ItemModel>, INotifyPropertyChanged
    {
        private AutostartEntry item;
        private string comment;
        private PropertyChangedEventHandler propertyChanged;
        private ImageSource image;
        private bool selected;
        private bool visible = true;

        /// <summary>
        /// The entry must be non-null because its Name is read immediately; a comment saved under
        /// the name is loaded here once and not reloaded if Name changes later.
        /// </summary>
        public ItemModel(AutostartEntry entry)
        {
            this.item = entry;
            this.comment = CommentManager.Instance.Get(this.item.Name);
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Same lock-free compare-exchange loop as the Firewall event: it retries until the
        /// delegate is swapped against an unchanged snapshot.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler observed = this.propertyChanged;
                PropertyChangedEventHandler current;
                do
                {
                    current = observed;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)global::System.Delegate.Combine(current, value);
                    observed = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updated, current);
                } while ((object)observed != current);
            }
            remove
            {
                PropertyChangedEventHandler observed = this.propertyChanged;
                PropertyChangedEventHandler current;
                do
                {
                    current = observed;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)global::System.Delegate.Remove(current, value);
                    observed = global::System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updated, current);
                } while ((object)observed != current);
            }
        }

        /// <summary>
        /// A null or empty property name raises nothing, so bindings are never told that all
        /// properties changed.
        /// </summary>
        protected void InvokePropertyChanged(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public AutostartEntry Item
        {
            get
            {
                return this.item;
            }
        }

        public string Name
        {
            get
            {
                return this.item.Name;
            }
            set
            {
                this.item.Name = value;
                this.InvokePropertyChanged("Name");
            }
        }

        public string ExecutableNameWithoutExtension
        {
            get { return this.item.ExecutableNameWithoutExtension; }
        }

        public string Path
        {
            get
            {
                return this.item.Path;
            }
            set
            {
                this.item.Path = value;
                this.InvokePropertyChanged("Path");
                // ParameterPath is derived from Path and Arguments, so listeners are told it
                // changed too; the cached icon belongs to the old path.
                this.InvokePropertyChanged("ParameterPath");
                this.image = null;
                this.InvokePropertyChanged("Image");
            }
        }

        public string Arguments
        {
            get
            {
                return this.item.Arguments;
            }
            set
            {
                this.item.Arguments = value;
                this.InvokePropertyChanged("Arguments");
                // ParameterPath joins Path and Arguments, so a change to either one has to be
                // announced for it as well.
                this.InvokePropertyChanged("ParameterPath");
            }
        }

        public bool Started
        {
            get
            {
                return this.item.Started;
            }
            set
            {
                this.item.Started = value;
                this.InvokePropertyChanged("Started");
            }
        }

        public Status Status
        {
            get
            {
                return this.item.Status;
            }
            set
            {
                this.item.Status = value;
                this.InvokePropertyChanged("Status");
                // Autostart is computed from Status and has no setter, so this is its only change
                // notification.
                this.InvokePropertyChanged("Autostart");
            }
        }

        public AutorunType AutorunType
        {
            get
            {
                return this.item.AutorunType;
            }
            set
            {
                // Unlike the other setters, this one raises no PropertyChanged, so bound views
                // don't refresh when AutorunType is reassigned.
                this.item.AutorunType = value;
            }
        }

        public StartUser StartUser
        {
            get
            {
                return this.item.StartUser;
            }
            set
            {
                this.item.StartUser = value;
                this.InvokePropertyChanged("StartUser");
            }
        }

        /// <summary>
        /// Example: Path "C:\a.exe" with Arguments "-min" gives "C:\a.exe -min"; with null or empty
        /// Arguments the path is returned alone, with no trailing space.
        /// </summary>
        public String ParameterPath
        {
            get
            {
                if (String.IsNullOrEmpty(this.Arguments))
                {
                    return this.item.Path;
                }
                else
                {
                    return this.item.Path + " " + this.Arguments;
                }
            }
        }

        [XmlIgnore]
        public bool ShowWarning
        {
            get
            {
                return this.item.IsNotALink;
            }
            set
            {
                this.item.IsNotALink = value;
                this.InvokePropertyChanged("ShowWarning");
            }
        }

        [XmlIgnore]
        public bool Autostart
        {
            get
            {
                // Enabled and Error both count as starting automatically; every other status
                // yields false.
                if (this.Status == Status.Enabled || this.Status == Status.Error)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        [XmlIgnore]
        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                this.selected = value;
                this.InvokePropertyChanged("Selected");
            }
        }

        [XmlIgnore]
        public int UserRating
        {
            get { return this.item.UserRating; }
            set
            {
                this.item.UserRating = value;
                this.InvokePropertyChanged("UserRating");
            }
        }

        [XmlIgnore]
        public ImageSource Image
        {
            get
            {
                // A null result, whether from a missing file or a swallowed exception, is not
                // cached, so each later read of Image tries to load it again.
                if (this.image == null)
                {
                    try
                    {
                        this.image = IconHelper.GetIconImage(this.Path);
                    }
                    catch (Exception)
                    {
                    }
                }
                return this.image;
            }
        }

        [XmlIgnore]
        public bool UserSelectionEnabled
        {
            get
            {
                // Task scheduler entries are the only kind reported as not selectable by the user.
                if (this.item is TaskSchedulerEntry)
                {
                    return false;
                }
                return true;
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
                this.InvokePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Both Equals overloads defer to AutostartEntry.Equals, so two models are equal whenever
        /// their wrapped entries are.
        /// </summary>
        public bool Equals(AutostartEntry other)
        {
            return this.item.Equals(other);
        }

        public bool Equals(ItemModel other)
        {
            if (other == null)
            {
                return false;
            }
            return this.Item.Equals(other.Item);
        }

        public String Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
                // Stored under the current Name, so models whose entries share a name also share a
                // comment; CommentExist is notified because it is computed from this value.
                CommentManager.Instance.Add(this.item.Name, value);
                this.InvokePropertyChanged("Comment");
                this.InvokePropertyChanged("CommentExist");
            }
        }

        public bool CommentExist
        {
            get
            {
                return !String.IsNullOrEmpty(this.comment);
            }
        }

        [XmlIgnore]
        public Location Location
        {
            get
            {
                // Same type-to-location mapping as Firewall.NewEntrySub; a null item or any other
                // subclass gives Unknown.
                if (this.item != null && this.item is RegistryEntry)
                {
                    return Location.Registry;
                }
                else if (this.item != null && this.item is AutostartFolderEntry)
                {
                    return Location.Folder;
                }
                else if (this.item != null && this.item is TaskSchedulerEntry)
                {
                    return Location.Taskscheduler;
                }
                return Location.Unknown;
            }
        }

        public override string ToString()
        {
            return this.Name + " " + this.Path;
        }

        public void LoadRatingURL(string langString)
        {
            if (this.item != null)
            {
                // A UserRating of -2 or -1 opens the rating URL for the entry; any other value
                // opens the page showing user comments, both in the given language.
                if (this.item.UserRating == -2 || this.item.UserRating == -1)
                {
                    string fileName = this.item.GetUrlForAutostartRate(langString);
                    AbCommons.Helper.InternetHelper.OpenUrl(fileName);
                }
                else
                {
                    string fileName = this.item.GetUrlForAutostartShowUserComments(langString);
                    AbCommons.Helper.InternetHelper.OpenUrl(fileName);
                }
            }
        }
    }
}
