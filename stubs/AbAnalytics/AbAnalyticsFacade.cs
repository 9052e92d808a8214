// Stand-in for the maker's analytics: nothing is tracked.
using System.Threading.Tasks;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using LordaNia;

namespace AbAnalytics
{
    public static class AbAnalyticsFacade
    {
        private static IAbLog _log;

        /// <summary>
        /// This stub keeps only the log and ignores every other argument.
        /// </summary>
        public static void Compose(AppInformation appInformation, string email, string userId, Language language, IAbLog log)
        {
            _log = log;
        }

        public static Task TrackPromoTag()
        {
            _log?.Debug("Promo tag not tracked (no analytics server)");
            return Task.CompletedTask;
        }
    }
}
