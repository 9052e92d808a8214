// Stand-in for the maker's AbCommons.Models.Remote: requests to and answers from the maker's web
// services, sent with RestSharp.
using System.Collections.Generic;
using System.Threading.Tasks;
using AbCommons.Models.Remote.Enums;
using AbCommons.Models.Remote.Models;
using AbLog.Commons.Interfaces;
using RestSharp;

namespace AbCommons.Models.Remote.Enums
{
    public enum RemoteRequestType
    {
        Get,
        Post
    }
}

namespace AbCommons.Models.Remote.Models
{
    public class RemoteEndpointRequest
    {
        public RemoteEndpointRequest(string route, Dictionary<string, string> values, string token, Dictionary<string, string> additionalHeaders)
        {
            Route = route;
            Values = values;
            Token = token;
            AdditionalHeaders = additionalHeaders;
        }

        public string Route { get; }
        public Dictionary<string, string> Values { get; }
        public string Token { get; }
        public Dictionary<string, string> AdditionalHeaders { get; }
    }

    public class RemoteEndpointResponse
    {
        public RemoteEndpointResponse(int responseCode, string data)
        {
            ResponseCode = responseCode;
            Data = data;
        }

        /// <summary>The HTTP status code; 0 when no answer came.</summary>
        public int ResponseCode { get; }
        public string Data { get; }
    }
}

namespace AbCommons.Models.Remote.Interfaces
{
    public interface IRemoteEndpoint<T>
    {
        Task<T> Request(IAbLog log, RemoteEndpointRequest request, RemoteRequestType remoteRequestType);
    }
}

namespace AbCommons.Models.Remote
{
    public class RemoteResponseParser
    {
        public RemoteEndpointResponse Parse(RestResponse response) => new RemoteEndpointResponse((int)response.StatusCode, response.Content);
    }
}
