/*
 * Feature screen settings with no members beyond those of the feature screen base.
 */
namespace MinoDor.Model.FreeScreen;

public class FreeScreenParameter : FeatureScreenParameter
{
}
