// Stand-in for the maker's AbLog log levels (older name: CytaLin's CytaLinLevel).
namespace AbLog.Commons.Enumerations
{
    public enum AbLogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL,
        VERBOSE,
        STATISTICS
    }
}
