/*
 * Abstraction for sending a remote registration request of a given type and asynchronously
 * receiving the endpoint's response.
 */
using System.Threading.Tasks;
using AbCommons.Models.Remote.Enums;
using AbCommons.Models.Remote.Models;

namespace PrinoTia.Model.Registration.Remote.Interfaces
{
    public interface IRemoteRegistrationEndpoint
    {
        Task<RemoteEndpointResponse> Request(RemoteEndpointRequest request, RemoteRequestType remoteRequestType);
    }
}
