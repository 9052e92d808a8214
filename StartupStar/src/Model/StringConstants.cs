/*
 * Fixed names used by the application. Most are JSON file names; two are names for the firewall's
 * logger and its scheduled task.
 */
namespace StartupStar.Model
{
    internal class StringConstants
    {
        public static readonly string BackupAutostartEntriesFileName = "BackupAutostartEntries.json";
        public static readonly string CommentsFileName = "comments.json";
        public static readonly string FirewallAllowEntriesFileName = "AllowEntries.json";
        public static readonly string FirewallBlockEntriesFileName = "BlockedEntries.json";
        public static readonly string EntryCommentsFileName = "EntryComments.json";
        public static readonly string FirewallInfoFileName = "FirewallInfo.json";
        public static readonly string FirewallLastEntriesFileName = "LastEntries.json";
        /// <summary>
        /// The logger name and the task scheduler name below are the same string.
        /// </summary>
        public static readonly string FirewallLoggerName = "StartupStar Firewall";
        public static readonly string FirewallMyProgramsFileName = "_myPrograms.json";
        public static readonly string FirewallRecommendationFileName = "_recomendation.json";
        public static readonly string FirewallSettingsFileName = "FirewallSettings.json";
        public static readonly string FirewallSuspiciousFoldersFileName = "SuspiciousFolders.json";
        public static readonly string FirewallTaskSchedulerName = "StartupStar Firewall";
    }
}
