using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using RalnoRa.Entities;
using RalnoRa.Entities.XDSoba;
using RalnoRa.Utils;

namespace RalnoRa.Service.XDSoba
{
    /// <summary>
    /// Connection of the point of sale to the XDSoba ordering hub ({BaseUrl}), as a tenant's user
    /// (HTTP Basic authentication, the tenant in its own header).
    /// </summary>
    public class XDSobaService
    {
        /// <summary>Address of the XDSoba hub.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8451/xdsoba";

        private readonly IXDSobaOperations _operations;

        /// <param name="operations">The point of sale's handler of the orders received; none for a credential check.</param>
        public XDSobaService(IXDSobaOperations operations)
        {
            _operations = operations;
        }

        /// <summary>Connects with the settings' credentials and disconnects again.</summary>
        public async Task<EnumXDSobaConnectionResult> OnValidateCredentials(XDSobaConfiguration config, CancellationTokenSource cancellation)
        {
            string credential = Convert.ToBase64String(Encoding.ASCII.GetBytes(config.Username + ":" + config.Password));
            var connection = new HubConnectionBuilder()
                .WithUrl(BaseUrl, options =>
                {
                    options.Headers.Add("Authorization", "Basic " + credential);
                    options.Headers.Add("XDTenantId", config.TenantId);
                })
                .Build();
            try
            {
                await connection.StartAsync(cancellation.Token);
                return EnumXDSobaConnectionResult.Success;
            }
            catch (HttpRequestException ex) when (ex.Message.Contains(((int)HttpStatusCode.Unauthorized).ToString()))
            {
                return EnumXDSobaConnectionResult.InvalidCredentials;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return EnumXDSobaConnectionResult.ConnectionError;
            }
            finally
            {
                await connection.DisposeAsync();
            }
        }
    }
}
