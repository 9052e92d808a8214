/*
 * Contract for price data tied to an app and language, with override values for the price and
 * website link.
 */
#region using

using AbCommons.Models;
using LordaNia;

#endregion

namespace MinoDor.Model.Interfaces
{
    public interface IPriceInformation
    {
		#region properties

		AppInformation AppInformation { get; set; }
		Language Language { get; set; }
		double OverridePrice { get; set; }
        string OverrideWebsiteLink { get; set; }

		#endregion
    }
}
