// Stand-in for the maker's AbCommons.Helper.AggregateExceptionHelper (older name: AlbeLix.Helper).
using System;
using System.Collections.Generic;
using AbCommons.Extensions.System.Threading.Tasks;

namespace AbCommons.Helper
{
    public static class AggregateExceptionHelper
    {
        public static List<Exception> GetInnerExceptions(AggregateException exception) => exception.GetInnerExceptions();
    }
}
