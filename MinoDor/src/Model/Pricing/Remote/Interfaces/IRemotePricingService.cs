/*
 * Asynchronous contract for getting regular and offer price information for one app; each call
 * takes an AppInformation and returns a response task.
 */
#region using

using System.Threading.Tasks;
using AbCommons.Models;
using MinoDor.Model.Pricing.Remote.Models;

#endregion

namespace MinoDor.Model.Pricing.Remote.Interfaces
{
    public interface IRemotePricingService
    {
		#region functions

		Task<PriceInformationResponse> GetPriceInformationAsync(AppInformation appInformation);
		Task<OfferPriceInformationResponse> GetOfferPriceInformationAsync(AppInformation appInformation);

		#endregion
    }
}
