/*
 * Three text case options, implicitly numbered zero to two.
 */
namespace StartupStar.View.Extensions
{
    public enum TextCase
    {
        Original,
        AllLower,
        AllUpper
    }
}
