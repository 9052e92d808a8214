/*
 * Keeps free-text comments keyed by strings in a JSON file. A shared instance comes from Instance,
 * and Init must run first: it loads the file, and every public method checks that it has run. Each
 * Add or Delete writes the whole dictionary back through a temporary file. Load and save errors
 * are logged and then rethrown.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using log4net;

namespace StartupStarLogic
{
    public class CommentManager
    {
        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static CommentManager instance = null;
        private bool isInit = false;
        private string commentFilePath = null;
        private ConcurrentDictionary<string, string> comments = null;
        private ILog logger = null;
        private readonly object saveLock = new object();

        public CommentManager()
        {
        }

        public static CommentManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new CommentManager();
                return instance;
            }
        }

        public void Init(string path, ILog logger)
        {
            if (String.IsNullOrEmpty(path))
                throw new System.NullReferenceException("Path must be not null or empty");

            // Reset first, so if loading throws, even a manager that was set up before stays
            // uninitialized and later calls throw.
            isInit = false;
            this.commentFilePath = path;
            this.logger = logger;

            // A file that cannot be read makes Init throw, so that no later save overwrites it.
            this.LoadComments();
            isInit = true;
        }

        private void CheckForInit()
        {
            if (!isInit)
                throw new System.ApplicationException("Cannot get comments. Please initilize the CommenteManager first.");
        }

        public void Add(string key, string value)
        {
            if (String.IsNullOrEmpty(key))
                throw new ArgumentException();

            this.CheckForInit();

            // A null or empty value removes the key instead of storing it. Delete saves, and the
            // save below runs again, so the file is written twice.
            if (String.IsNullOrEmpty(value))
                this.Delete(key);
            else
            {
                if (comments.ContainsKey(key))
                    comments[key] = value;
                else
                    comments.TryAdd(key, value);
            }

            this.SaveComments();
        }

        /// <summary>
        /// Returns null when the key is missing.
        /// </summary>
        public string Get(string key)
        {
            this.CheckForInit();

            string value = null;
            comments.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Saves even when the key was not present.
        /// </summary>
        public void Delete(string key)
        {
            this.CheckForInit();

            string value;
            comments.TryRemove(key, out value);
            this.SaveComments();
        }

        private void SaveComments()
        {
            if (comments == null)
                comments = new ConcurrentDictionary<string, string>();

            try
            {
                // One save at a time, so the last file written holds the latest changes.
                lock (saveLock)
                {
                    var toFile = JsonConvert.SerializeObject(comments);

                    // The text is written to a temporary file that then replaces the old one, so
                    // a failed write leaves the old file whole. The failure reaches the caller.
                    string tempFile = commentFilePath + SR.UebergangExtension;
                    // File.Replace is called with no backup file, and a move is used when no
                    // comment file exists yet.
                    File.WriteAllText(tempFile, toFile);
                    if (File.Exists(commentFilePath))
                        File.Replace(tempFile, commentFilePath, null);
                    else
                        File.Move(tempFile, commentFilePath);
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Error(ex);
                throw;
            }
        }

        private void LoadComments()
        {
            // A fresh dictionary, so a missing file gives no comments and calling Init again
            // discards the ones held in memory.
            comments = new ConcurrentDictionary<string, string>();

            if (File.Exists(commentFilePath))
            {
                try
                {
                    var fromFile = File.ReadAllText(commentFilePath);
                    comments = JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(fromFile);
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Error(ex);
                    throw;
                }

                // JSON text such as the literal null deserializes to null, which leaves an empty
                // dictionary.
                if (comments == null)
                    comments = new ConcurrentDictionary<string, string>();
            }
        }
    }
}
