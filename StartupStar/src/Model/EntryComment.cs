/*
 * Links an entry path to a free-text comment. The parameterless constructor satisfies the new()
 * constraint of the JSON helpers.
 */
namespace StartupStar.Model
{
    public class EntryComment
    {
        public string EntryPath;
        public string Comment;

        public EntryComment()
        {
        }

        public EntryComment(string entryPath, string comment)
        {
            EntryPath = entryPath;
            Comment = comment;
        }
    }
}
