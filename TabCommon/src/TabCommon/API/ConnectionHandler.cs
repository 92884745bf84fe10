/*
 * Builds and caches RestSharp clients keyed by base URL, and defines the JSON shapes sent to and
 * received from the API. These are a token request filled from the local host's first IPv4 address
 * and two identifiers, a state-plus-content result, and a section creation reply. GetClient is the
 * only place clients are created. A factory built with an HttpClient hands that same HttpClient to
 * every client it creates.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using RestSharp;
using TabCommon;
using TabCommon.Helper;

namespace TabCommon.API
{
    public class RestClientFactory
    {
        private readonly Dictionary<string, RestClient> _clients = new();
        /// <summary>
        /// Null when the parameterless constructor is used; GetClient then lets RestSharp build
        /// each client without a shared HttpClient.
        /// </summary>
        private readonly HttpClient _httpClient;
        private const int DefaultTimeoutSeconds = 10;

        /// <summary>
        /// 120000 ms, that is two minutes, applied to every client this factory builds.
        /// </summary>
        internal static TimeSpan RequestTimeout =>
            TimeSpan.FromMilliseconds(120000);

        public RestClientFactory()
        {
        }

        public RestClientFactory(HttpClient httpClient)
        {
            ArgumentNullException.ThrowIfNull(httpClient, nameof(httpClient));
            _httpClient = httpClient;
        }

        public RestClient GetClient(string baseUrl)
        {
            lock (_clients)
            {
                if (!_clients.TryGetValue(baseUrl, out var client))
                {
                    // With ThrowOnAnyError false, RestSharp reports failed calls through the
                    // response object instead of throwing.
                    var options = new RestClientOptions(baseUrl)
                    {
                        ThrowOnAnyError = false,
                        Timeout = RequestTimeout
                    };
                    client = _httpClient is null
                        ? new RestClient(options)
                        : new RestClient(_httpClient, options);
                    _clients.Add(baseUrl, client);
                }

                return client;
            }
        }
    }


    public class RequestTokenData
    {
        [Newtonsoft.Json.JsonProperty("username")]
        public string Username { get; set; }

        [Newtonsoft.Json.JsonProperty("check")]
        public string Check { get; set; } //must contain 16 characters

        [Newtonsoft.Json.JsonProperty("APPID")]
        public string APPID { get; set; }

        [Newtonsoft.Json.JsonProperty("PASSWORD")]
        public string Password { get; set; }

        [Newtonsoft.Json.JsonProperty("Salt")]
        public string Salt { get; set; }

        [Newtonsoft.Json.JsonProperty("PIN")]
        public string Pin { get; set; }

        /// <summary>
        /// Takes the first address of the InterNetwork (IPv4) family as Username; if there is none,
        /// Username stays an empty string. Password and Salt are left null for the caller to set.
        /// </summary>
        public static RequestTokenData Get()
        {
            var myIP = "";
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    myIP = ip.ToString();
                    break;
                }
            }

            return new RequestTokenData
            {
                Check = "<CHECK-VALUE-16>",
                Username = myIP,
                APPID = ID.TabID,
                Pin = ID.LoginCode
            };
        }
    }




    public class RequestResult
    {
        [Newtonsoft.Json.JsonProperty("state")]
        public int State { get; set; }

        [Newtonsoft.Json.JsonProperty("Content")]
        public string Content { get; set; }
    }

    public class SectionCreateResponse
    {
        [Newtonsoft.Json.JsonProperty("file_id")]
        public int Id { get; set; }

        [Newtonsoft.Json.JsonProperty("Name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("Hash")]
        public string Hash { get; set; }
    }
}
