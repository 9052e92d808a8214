namespace StartupStar.Controller
{
    using System.Collections.Generic;
    using System.Linq;
    using StartupStar.Helper;
    using StartupStar.Model;

    /// <summary>
    /// The users' comments on entries, by the entry's path, kept in comments.json.
    /// </summary>
    public static class CommentController
    {
        private static readonly object _lock = new object();
        private static List<EntryComment> _comments;

        private static List<EntryComment> Comments =>
            _comments ??= JSONHelper.ReadFromJsonFile<List<EntryComment>>(StringConstants.CommentsFileName) ?? new List<EntryComment>();

        /// <returns>The stored comment, or null when the path has none.</returns>
        public static EntryComment GetEntryCommentForPath(string path)
        {
            lock (_lock)
                return Comments.FirstOrDefault(c => c.EntryPath == path);
        }

        /// <returns>The comment text, or "" when the path has none.</returns>
        public static string GetCommentForPath(string path) => GetEntryCommentForPath(path)?.Comment ?? string.Empty;

        public static void AddEntryComment(EntryComment entryComment)
        {
            lock (_lock)
                Comments.Add(entryComment);
        }

        public static void Save()
        {
            lock (_lock)
                JSONHelper.WriteToJsonFile(StringConstants.CommentsFileName, Comments);
        }
    }
}
