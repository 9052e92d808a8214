/*
 * Sends requests to the pricing host with RestSharp and hands each raw response to
 * RemoteResponseParser. The constructor checks host and token and creates one RestClient that
 * every later request reuses. Each request carries the token as the "access_token" query parameter
 * and two headers naming the core library version and "dotnet", followed by the caller's own
 * headers and values.
 */
using AbCommons.Helper;
using AbCommons.Models.Remote;
using AbCommons.Models.Remote.Enums;
using AbCommons.Models.Remote.Interfaces;
using AbCommons.Models.Remote.Models;
using AbLog.Commons.Interfaces;
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MinoDor.Model.Pricing.Remote;

public class RemotePricingEndpoint : IRemoteEndpoint<RemoteEndpointResponse>
{
    private readonly string _host;
    private readonly string _token;
    private readonly RemoteResponseParser _remoteResponseParser;
    private readonly RestClient _client;

    public RemotePricingEndpoint(string host, string token)
    {
        Guard.ThrowIfNullOrWhitespace(host, nameof(host));
        Guard.ThrowIfNullOrWhitespace(token, nameof(token));

        _host = host;
        _token = token;
        _remoteResponseParser = new RemoteResponseParser();
        _client = new RestClient(_host);
    }

    public async Task<RemoteEndpointResponse> Request(IAbLog log, RemoteEndpointRequest request, RemoteRequestType remoteRequestType)
    {
        Guard.ThrowIfNull(request);

        // Starts from the enum's default value, which is kept for any request type other than Get
        // and Post.
        var requestMethod = new Method();

        switch (remoteRequestType)
        {
            case RemoteRequestType.Get:
                requestMethod = Method.Get;
                break;

            case RemoteRequestType.Post:
                requestMethod = Method.Post;
                break;
        }

        var restRequest = new RestRequest(request.Route, requestMethod);
        restRequest.AddQueryParameter("access_token", _token);
        restRequest.AddHeader("x-abs-abcore-version", AbCommons.AbCoreInfo.VersionFormatted);
        restRequest.AddHeader("x-abs-abcore-type", "dotnet");

        // Caller headers are added after the fixed ones, and a null collection is skipped.
        if (request.AdditionalHeaders != null)
        {
            foreach (var additionalHeader in request.AdditionalHeaders)
            {
                restRequest.AddHeader(additionalHeader.Key, additionalHeader.Value);
            }
        }

        if (request.Values != null)
        {
            foreach (var parameter in request.Values)
            {
                // GetOrPost values go into the query string of a GET and into the form body of a
                // POST.
                restRequest.AddParameter(parameter.Key, parameter.Value, ParameterType.GetOrPost);
            }
        }

        var cancellationTokenSource = new CancellationTokenSource();
        var restResponse = await _client.ExecuteAsync(restRequest, cancellationTokenSource.Token);

        return _remoteResponseParser.Parse(restResponse);
    }
}
