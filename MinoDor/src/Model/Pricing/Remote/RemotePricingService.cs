/*
 * Fetches a product's prices and its in-app discount offer from the pricing host and turns the
 * replies into response objects with a status. A single shared instance is built lazily:
 * InitializeService must run first, and the instance is created with its logger on the first read
 * of Instance. Both fetch methods build a route from the app id, add a user-agent header and send
 * a GET through the endpoint. The parse methods then deserialize the body and map the HTTP code to
 * a PriceStatus, and parsing exceptions are caught and reported as ServerError.
 */
using AbCommons.Helper;
using AbCommons.Models;
using AbCommons.Models.Remote.Enums;
using AbCommons.Models.Remote.Interfaces;
using AbCommons.Models.Remote.Models;
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.Pricing.Remote.Interfaces;
using MinoDor.Model.Pricing.Remote.Models;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace MinoDor.Model.Pricing.Remote;

public sealed class RemotePricingService : IRemotePricingService
{
    /// <summary>
    /// Null until InitializeService runs, so reading Instance before that throws
    /// NullReferenceException. Calling InitializeService again replaces the Lazy, and the next read
    /// of Instance creates a new service.
    /// </summary>
    private static Lazy<RemotePricingService> _lazyInstance;

    public static RemotePricingService Instance => _lazyInstance.Value;

    private readonly IAbLog _log;
    /// <summary>
    /// Case-insensitive matching lets JSON names such as "product" or "licenseTypePriceInfo" bind
    /// to the PascalCase properties.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>App setting "MinoDor.PricingHost"; without it, this machine (no server there: no prices).</summary>
    private readonly string _remoteLicenseHost = System.Configuration.ConfigurationManager.AppSettings["MinoDor.PricingHost"] ?? "http://localhost:5082/";
    /// <summary>
    /// Filled with the app id, so AppId 42 gives "products/42" and, for offers,
    /// "offers/inappadbuydiscount42".
    /// </summary>
    private readonly string _routePriceInformation = "products/{0}";
    private readonly string _routeOfferPriceInformation = "offers/inappadbuydiscount{0}";

    private readonly string _priceInformationAccessToken = "<PRICE_INFORMATION_ACCESS_TOKEN>";
    private readonly IRemoteEndpoint<RemoteEndpointResponse> _remotePriceEndpoint;

    private RemotePricingService(IAbLog log)
    {
        _log = log;
        // The token also reaches the endpoint, which adds it to every request as the access_token
        // query parameter.
        _remotePriceEndpoint = new RemotePricingEndpoint(_remoteLicenseHost, _priceInformationAccessToken);
    }

    public static void InitializeService(IAbLog log)
    {
        Guard.ThrowIfNull(log);
        _lazyInstance = new Lazy<RemotePricingService>(() => new RemotePricingService(log));
    }

    /// <summary>
    /// Needs a non-null appInformation; the request is a GET with no extra values.
    /// </summary>
    public async Task<PriceInformationResponse> GetPriceInformationAsync(AppInformation appInformation)
    {
        Guard.ThrowIfNull(appInformation);
        Guard.ThrowIfNullorLess(appInformation.AppId, nameof(appInformation.AppId));

        // The user-agent value is built from the app information and sent with each request as a
        // custom header.
        var headers = new Dictionary<string, string>
        {
            {"x-abs-useragent", UserAgentHelper.CreateUserAgentHeaderValue(appInformation)}
        };

        var request = new RemoteEndpointRequest(string.Format(_routePriceInformation, appInformation.AppId), null, _priceInformationAccessToken, headers);

        var response = await _remotePriceEndpoint.Request(_log, request, RemoteRequestType.Get);

        return ParsePriceResponse(response);
    }

    public async Task<OfferPriceInformationResponse> GetOfferPriceInformationAsync(AppInformation appInformation)
    {
        Guard.ThrowIfNull(appInformation);
        Guard.ThrowIfNullorLess(appInformation.AppId, nameof(appInformation.AppId));

        var headers = new Dictionary<string, string>
        {
            {"x-abs-useragent", UserAgentHelper.CreateUserAgentHeaderValue(appInformation)}
        };

        var request = new RemoteEndpointRequest(string.Format(_routeOfferPriceInformation, appInformation.AppId), null, _priceInformationAccessToken, headers);

        var response = await _remotePriceEndpoint.Request(_log, request, RemoteRequestType.Get);

        return ParseOfferPriceResponse(appInformation.AppId, response);
    }

    private PriceInformationResponse ParsePriceResponse(RemoteEndpointResponse response)
    {
        try
        {
            // The body is deserialized before the status code is looked at, so error replies still
            // pass along whatever prices their body contains. A body that is not valid JSON throws
            // and ends in the catch below.
            var deserializedAppInformationResponse = JsonSerializer.Deserialize<PriceInformationResponseData>(response.Data, _jsonSerializerOptions);
            var priceInfo = deserializedAppInformationResponse?.Product?.LicenseTypePriceInfo;
            // True only when a tag equals "hasPlusVersion" exactly, with a case-sensitive
            // comparison; a missing product or tag list gives false.
            bool hasPlusVersion = deserializedAppInformationResponse?.Product?.AdditionalTags?.Any(tag => tag.Equals("hasPlusVersion")) ?? false;

            switch (response.ResponseCode)
            {
                case 200:
                    return new PriceInformationResponse(PriceStatus.Ready, priceInfo, hasPlusVersion);

                case 403:
                    _log?.Warn("Retrieving price information failed (Unauthorized)");
                    return new PriceInformationResponse(PriceStatus.Unauthorized, priceInfo, hasPlusVersion);

                case 404:
                    _log?.Warn("Retrieving price information failed (Product not found)");
                    return new PriceInformationResponse(PriceStatus.ProductNotFound, priceInfo, hasPlusVersion);

                case 429:
                    _log?.Warn("Retrieving price information failed (Too many requests)");
                    return new PriceInformationResponse(PriceStatus.TooManyRequests, priceInfo, hasPlusVersion);

                case 503:
                    _log?.Warn("Retrieving price information failed (Server maintenance)");
                    return new PriceInformationResponse(PriceStatus.ServerMaintenance, priceInfo, hasPlusVersion);

                // HTTP 500 and every code not listed above map to ServerError and are logged as
                // errors, unlike the warnings above.
                case 500:
                default:
                    _log?.Error("Error while retrieving price information");
                    return new PriceInformationResponse(PriceStatus.ServerError, priceInfo, hasPlusVersion);
            }
        }
        catch (Exception ex)
        {
            _log?.Error("Error while parsing price response", ex);
            // After an exception no prices are kept and HasPlusVersion is false.
            return new PriceInformationResponse(PriceStatus.ServerError, null, false);
        }
    }
    
    private OfferPriceInformationResponse ParseOfferPriceResponse(int appId, RemoteEndpointResponse response)
    {
        try
        {
            // As with product prices, the offer body is deserialized for every status code, and
            // the response object applies its own defaults when the offer is missing.
            var deserializedAppInformationResponse = JsonSerializer.Deserialize<OfferPriceInformationResponseData>(response.Data, _jsonSerializerOptions);
            switch (response.ResponseCode)
            {
                case 200:
                    return new OfferPriceInformationResponse(appId, PriceStatus.Ready, deserializedAppInformationResponse);

                case 403:
                    _log?.Warn("Retrieving offer price information failed (Unauthorized)");
                    return new OfferPriceInformationResponse(appId, PriceStatus.Unauthorized, deserializedAppInformationResponse);

                case 404:
                    _log?.Warn("Retrieving price information failed (Product not found)");
                    return new OfferPriceInformationResponse(appId, PriceStatus.ProductNotFound, deserializedAppInformationResponse);

                case 429:
                    _log?.Warn("Retrieving price information failed (Too many requests)");
                    return new OfferPriceInformationResponse(appId, PriceStatus.TooManyRequests, deserializedAppInformationResponse);

                case 503:
                    _log?.Warn("Retrieving price information failed (Server maintenance)");
                    return new OfferPriceInformationResponse(appId, PriceStatus.ServerMaintenance, deserializedAppInformationResponse);

                case 500:
                default:
                    // Unlike the product path, this log entry for an unexpected code includes the
                    // code and the raw body.
                    _log?.Error($"Error while retrieving price information ({response.ResponseCode} - {response.Data})");
                    return new OfferPriceInformationResponse(appId, PriceStatus.ServerError, deserializedAppInformationResponse);
            }
        }
        catch (Exception ex)
        {
            _log?.Error("Error while parsing price response", ex);
            // Passing null data gives no prices, an inactive offer, a discount of 0 and an
            // unbounded validity range.
            return new OfferPriceInformationResponse(appId, PriceStatus.ServerError, null);
        }
    }
}
