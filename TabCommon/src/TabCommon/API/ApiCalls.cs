/*
 * Wraps a server's HTTP API. Most methods build a string dictionary and pass it to
 * ExecuteEncryptedAsync. That method adds a check entry, serializes the dictionary to JSON,
 * AES-encrypts it with a password and an IV taken from the security provider for a fresh iterator,
 * and posts it as the multipart fields IT and CONTENT with a Token cookie. The reply is decrypted
 * into a RequestResult, whose Content the callers usually Base64-decode into their own types. The
 * handshake, display-info and application-download calls instead go unencrypted through
 * PostRequest, which tries the legacy base path, falls back to the root path on 404, and remembers
 * the working path per origin under a lock. Encrypted calls read that remembered path but never
 * probe, so they use the legacy path until an unencrypted call to the same origin has succeeded.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TabCommon;
using TabCommon.Helper;
using TabCommon.Types;
using TabConnection;
using TabConnection.API;

namespace TabCommon.API
{
    /// <summary>
    /// One instance holds the Token and the per-origin base-path cache, and each call names its
    /// target server through _ip, so a single instance can address several servers.
    /// </summary>
    public class ApiCalls
    {
        /// <summary>
        /// JSON shape for the file endpoints; the same object is sent in CreateFileData and read
        /// back from the list and get calls.
        /// </summary>
        [DebuggerDisplay("Typ = {Type} Name = {Name}.{Extension}")]
        public class FileData
        {
            /// <summary>
            /// Type stores these values as an int in declaration order: Picture 0, Webcam 1, Text
            /// 2, DynamicText 3.
            /// </summary>
            public enum Type_e
            {
                Picture,
                Webcam,
                Text,
                DynamicText,
            }

            public string Data { get; set; }
            public string Name { get; set; }
            public string Extension { get; set; }
            public string Hash { get; set; }
            public string AddData { get; set; }
            public int Type { get; set; }
            public int Size_B { get; set; }

            public FileData() { }

            /// <summary>
            /// For Webcam the whole path is kept as Name with Extension "http" and the file system
            /// is never touched. Otherwise the path is split: "C:\img\plan.png" gives Name "plan"
            /// and Extension "png". Data and Size_B are filled only with _filldata; without it Data
            /// stays null and Size_B stays 0.
            /// </summary>
            public FileData(string _path, Type_e _type, bool _filldata = false)
            {
                Type = (int)_type;
                if (_type == Type_e.Webcam)
                {
                    Name = _path;
                    Extension = "http";
                    return;
                }
                if (_filldata)
                {
                    // The whole file is read into memory at once, and a missing file throws here
                    // from the constructor.
                    byte[] data = File.ReadAllBytes(_path);
                    Data = Convert.ToBase64String(data);
                    Size_B = data.Length;
                }
                // Replace removes every dot in the extension, and a path without an extension
                // gives an empty string.
                Extension = Path.GetExtension(_path).Replace(".", "");
                Name = Path.GetFileNameWithoutExtension(_path);
            }
        }

        /// <summary>
        /// ExecuteEncryptedAsync adds this under the key check to every encrypted payload.
        /// </summary>
        private const string DecryptionValidCheck = "832fj3912dkl9312";
        /// <summary>
        /// Base path tried first for an origin with no remembered path; requests are sent to this
        /// prefix plus the resource.
        /// </summary>
        private const string LegacyApiBasePath = "/websites/WebServer/";
        /// <summary>
        /// Fallback base path, used after the legacy path answers 404 on an unencrypted request;
        /// IsNewGeneration compares against it.
        /// </summary>
        private const string NewApiBasePath = "/";
        /// <summary>
        /// Shared by every instance built with the two-argument constructor, so those instances
        /// share its clients.
        /// </summary>
        private static readonly RestClientFactory DefaultRestClientFactory = new RestClientFactory();

        private ISecurityProvider m_securityprovider;
        private IConnectionQualityProvider m_connectionqualityProvider;
        private readonly RestClientFactory RestClientFactory;
        /// <summary>
        /// Sent as the Token cookie, scoped to the target host, on each encrypted request; nothing
        /// in this class assigns it apart from the Token setter.
        /// </summary>
        private string m_token;
        /// <summary>
        /// Path remembered for the origin most recently passed to SelectApiPath, or null when that
        /// origin has none yet; m_apiOrigin names that origin.
        /// </summary>
        private string m_apiBasePath;
        private string m_apiOrigin;
        /// <summary>
        /// Guards m_apiOrigin, m_apiBasePath and m_apiPaths, because concurrent calls for different
        /// servers write them.
        /// </summary>
        private readonly object m_apiPathLock = new object();
        /// <summary>
        /// Keyed by scheme, host and port and compared case-insensitively; an entry is written only
        /// after an unencrypted PostRequest succeeded with that path.
        /// </summary>
        private readonly Dictionary<string, string> m_apiPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Token
        {
            get { return m_token; }
            set { m_token = value; }
        }
        public IConnectionQualityProvider ConnectionQualityProvider { get { return m_connectionqualityProvider; } }
        /// <summary>
        /// False before any request, after selecting an origin with no remembered path, and
        /// whenever the current origin remembered the legacy path.
        /// </summary>
        public bool IsNewGeneration
        {
            get { return m_apiBasePath == NewApiBasePath; }
        }

        public ApiCalls(ISecurityProvider _securityprovider, IConnectionQualityProvider _connectionqualityProvider)
        {
            m_securityprovider = _securityprovider;
            m_connectionqualityProvider = _connectionqualityProvider;
            RestClientFactory = DefaultRestClientFactory;
        }

        /// <summary>
        /// Only httpClient is checked for null; the providers are stored as given, and this
        /// instance gets its own factory around that client.
        /// </summary>
        public ApiCalls(ISecurityProvider securityProvider, IConnectionQualityProvider qualityProvider, HttpClient httpClient)
        {
            ArgumentNullException.ThrowIfNull(httpClient, nameof(httpClient));
            m_securityprovider = securityProvider;
            m_connectionqualityProvider = qualityProvider;
            RestClientFactory = new RestClientFactory(httpClient);
        }

        /// <summary>
        /// Returns null on any non-200 result, including a null result when the decrypted reply
        /// failed validation.
        /// </summary>
        public async Task<List<FileData>> GetFileDataList(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?file=1&instruction=list");

            if (resp?.State == 200)
            {
                List<FileData> files = JsonHelper.ConvertAndValidate<List<FileData>>(resp.Content.FromBase64());
                Log.Api("FileList: " + JsonConvert.SerializeObject(files, Formatting.Indented));
                return files;
            }
            return null;
        }

        /// <summary>
        /// The server finds the file by "Name.Extension", e.g. Name "plan" and Extension "png" give
        /// "plan.png"; Data of the argument is not sent.
        /// </summary>
        public async Task<FileData> GetFileData(string _ip, FileData _file)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("FileName", _file.Name + "." + _file.Extension);

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?file=1&instruction=get", data);

            if (resp?.State == 200)
            {
                return JsonHelper.ConvertAndValidate<FileData>(resp.Content.FromBase64());
            }
            return null;
        }

        /// <summary>
        /// Entries without a DocGroup are removed after logging, so the log shows more entries than
        /// the caller receives.
        /// </summary>
        public async Task<List<Bereich>> LoadBereiche(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&GetBereiche=1");

            if (resp?.State == 200)
            {
                List<Bereich> result = JsonHelper.ConvertAndValidate<List<Bereich>>(resp.Content.FromBase64());
                Log.Api($"Bereiche: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                result.RemoveAll(x => string.IsNullOrEmpty(x.DocGroup));
                return result;
            }
            return null;
        }

        /// <summary>
        /// hisvers carries the last known event id; sendeventdirect is added only when _getEvents
        /// is true, and its absence is the default.
        /// </summary>
        public async Task<StateRequestResult> SendPing(string _ip, int _eventid, bool _getEvents = false)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("hisvers", _eventid.ToString());
            if (_getEvents)
            {
                data.Add("sendeventdirect", "1");
            }

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "publicApi.php?Handshake=2", data);

            if (resp?.State == 200)
            {
                StateRequestResult result = JsonHelper.ConvertAndValidate<StateRequestResult>(resp.Content.FromBase64());
                Log.Api("Ping: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        /// <summary>
        /// Unlike the JSON calls, the reply Content is decoded straight into bytes. An empty
        /// filename, a non-200 state and any exception, including a network error or invalid
        /// Base64, all give an empty array, so callers cannot tell a missing image from a failed
        /// request.
        /// </summary>
        public async Task<byte[]> GetSectionImage(string _ip, string filename)
        {
            try
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    // The filename travels Base64-encoded inside the encrypted JSON.
                    data.Add("Section", filename.ToBase64());

                    RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&ViewFile=1", data);

                    if (resp?.State == 200)
                    {
                        return Convert.FromBase64String(resp.Content);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex.ToString());
            }

            return new byte[0];
        }

        /// <summary>
        /// Null docGroup and description are sent as empty strings. imageData must not be null,
        /// because Convert.ToBase64String throws on null before any request is made.
        /// </summary>
        public async Task<SectionCreateResponse> CreateSection(string _ip, string name, string extension, byte[] imageData, string docGroup = null, string description = null)
        {
            var payload = new
            {
                Name = name,
                Extension = extension,
                Data = Convert.ToBase64String(imageData),
                DocGroup = docGroup ?? "",
                Description = description ?? ""
            };
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The payload is JSON that is then Base64-encoded and placed as one string field
            // inside the outer encrypted JSON.
            data.Add("FileData", JsonConvert.SerializeObject(payload).ToBase64());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?section=1&instruction=create", data);

            if (resp?.State == 200)
            {
                SectionCreateResponse result = JsonHelper.ConvertAndValidate<SectionCreateResponse>(resp.Content.FromBase64());
                Log.Api("SectionCreate: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        /// <summary>
        /// True only for state 200; no reply body is read.
        /// </summary>
        public async Task<bool> DeleteSection(string _ip, int fileId)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("file_id", fileId.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?section=1&instruction=delete", data);

            if (resp?.State == 200)
            {
                Log.Api($"SectionDelete: FileId={fileId}");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the optional arguments that are not null are added, so a call with just fileId
        /// sends file_id alone. The background mode is sent as its integer value, and the colour as
        /// the decimal text of the uint.
        /// </summary>
        public async Task<bool> EditSection(string _ip, int fileId, string description = null, string fileTags = null, byte[] imageData = null, AnsichtBackgroundMode? canvasBackgroundMode = null, uint? canvasBackgroundColor = null)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("file_id", fileId.ToString());
            if (description != null)
            {
                data.Add("Description", description);
            }
            if (fileTags != null)
            {
                data.Add("FileTags", fileTags);
            }
            if (canvasBackgroundMode.HasValue)
            {
                data.Add("CanvasBackgroundMode", ((int)canvasBackgroundMode.Value).ToString());
            }
            if (canvasBackgroundColor.HasValue)
            {
                data.Add("CanvasBackgroundColor", canvasBackgroundColor.Value.ToString());
            }
            if (imageData != null)
            {
                // When an image is given, the description is repeated inside FileData, as an empty
                // string if description is null.
                var filePayload = new
                {
                    Data = Convert.ToBase64String(imageData),
                    Description = description ?? ""
                };
                data.Add("FileData", JsonConvert.SerializeObject(filePayload).ToBase64());
            }

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?section=1&instruction=edit", data);

            if (resp?.State == 200)
            {
                Log.Api($"SectionEdit: FileId={fileId}");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads one section file by its numeric id through the section endpoint, unlike
        /// GetFileData, which goes by file name.
        /// </summary>
        public async Task<FileData> GetFile(string _ip, int fileId)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("file_id", fileId.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?section=1&instruction=get", data);

            if (resp?.State == 200)
            {
                FileData result = JsonHelper.ConvertAndValidate<FileData>(resp.Content.FromBase64());
                Log.Api($"GetFile: FileId={fileId}");
                return result;
            }
            return null;
        }

        public async Task<List<Darstellung>> LoadDarstellungen(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&representation=1&instruction=get");

            if (resp?.State == 200)
            {
                List<Darstellung> result = JsonHelper.ConvertAndValidate<List<Darstellung>>(resp.Content.FromBase64());
                Log.Api($"Darstellungen: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        public async Task<List<TabCommon.Types.Connection>> LoadConnections(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&connection=1&instruction=get");

            if (resp?.State == 200)
            {
                List<TabCommon.Types.Connection> result = JsonHelper.ConvertAndValidate<List<TabCommon.Types.Connection>>(resp.Content.FromBase64());
                Log.Api($"Connections: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        /// <summary>
        /// On failure this returns an empty list rather than null, unlike the other loaders, so
        /// callers cannot tell "none" from "failed".
        /// </summary>
        public async Task<List<SectionConnection>> LoadSectionConnections(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SectionConnection=1&instruction=get");

            if (resp?.State == 200)
            {
                List<SectionConnection> result = JsonHelper.ConvertAndValidate<List<SectionConnection>>(resp.Content.FromBase64());
                Log.Api($"SectionConnection: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return new List<SectionConnection>();
        }

        public async Task<List<MeldePunkt>> LoadMeldepunkte(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&AllDetectors=1");

            if (resp?.State == 200)
            {
                List<MeldePunkt> result = JsonHelper.ConvertAndValidate<List<MeldePunkt>>(resp.Content.FromBase64());
                Log.Api($"Meldepunkte: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        /// <summary>
        /// mapkey and code are sent as strings; a non-200 state gives null.
        /// </summary>
        public async Task<MapKeyInfo> LoadMapKeyInfo(string _ip, string _mapkey, int _code)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("mapkey", _mapkey);
            data.Add("code", _code.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&GetEventInfo=1", data);

            if (resp?.State == 200)
            {
                MapKeyInfo result = JsonHelper.ConvertAndValidate<MapKeyInfo>(resp.Content.FromBase64());
                Log.Api($"MapKeyInfo: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        /// <summary>
        /// After decoding, any button whose Title equals one of the two fixed titles gets
        /// PinRequired forced to true, whatever the server sent. Groups with null Buttons are
        /// skipped, and the log shows the config after this override.
        /// </summary>
        public async Task<CustomButtonConfig> LoadCustomButtonConfig(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?custombuttons=1&instruction=list");

            if (resp?.State == 200)
            {
                CustomButtonConfig result = JsonHelper.ConvertAndValidate<CustomButtonConfig>(resp.Content.FromBase64());
                if (result?.Groups != null)
                {
                    foreach (CustomButton btn in result.Groups.SelectMany(group => group.Buttons ?? Enumerable.Empty<CustomButton>()))
                    {
                        if (btn.Title == "Scharfschalten")
                            btn.PinRequired = true;
                        if (btn.Title == "Mit Pin dies das. 732567")
                            btn.PinRequired = true;
                    }
                }
                Log.Api($"CustomButtons: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        public async Task<List<CustomButtonState>> LoadCustomButtonStates(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?custombuttons=1&instruction=get");

            if (resp?.State == 200)
            {
                List<CustomButtonState> result = JsonHelper.ConvertAndValidate<List<CustomButtonState>>(resp.Content.FromBase64());
                Log.Api($"CustomButtonStates: " + JsonConvert.SerializeObject(result, Formatting.Indented));
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns the raw State: 200 on success, the HTTP status when the transport failed, or -1
        /// when the decrypted reply did not validate. A null pin is sent as an empty string.
        /// </summary>
        public async Task<int> CustomButtonAction(string _ip, int _id, string _state, string _pin = null)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("button_id", _id.ToString());
            data.Add("state", _state);
            data.Add("pin", _pin ?? string.Empty);

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&custombuttons=1&instruction=set", data);
            return resp?.State ?? -1;
        }

        public async Task<List<SmartMapListItem>> GetSmartMapList(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?smartmap=1&instruction=list_all_json");

            if (resp?.State == 200)
            {
                List<SmartMapListItem> result = JsonHelper.ConvertAndValidate<List<SmartMapListItem>>(resp.Content.FromBase64());
                // Only the entry count is logged, not the list.
                Log.Api($"SmartMapList: {result?.Count ?? 0} entries");
                return result;
            }
            return null;
        }

        /// <summary>
        /// Accepts either Base64 or plain JSON: if FromBase64 throws FormatException, the raw
        /// Content is parsed instead. The decoded text is logged as received, not re-serialized.
        /// </summary>
        public async Task<VirtualAreasResponse> GetVirtualAreas(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?GetVirtualAreas=1");
            if (resp?.State != 200)
            {
                Log.Api("GetVirtualAreas: fehlgeschlagen, State=" + (resp?.State.ToString() ?? "null"));
                return null;
            }
            string decoded;
            try { decoded = resp.Content.FromBase64(); }
            catch (System.FormatException) { decoded = resp.Content; }
            Log.Api("GetVirtualAreas: " + decoded);
            VirtualAreasResponse result = JsonHelper.ConvertAndValidate<VirtualAreasResponse>(decoded);
            return result;
        }

        public async Task<SmartMapDetailResponse> GetSmartMapDetail(string _ip, string mapkey, bool includeImage = true)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("mapkey", mapkey);
            // The flag is sent as "1" or "0" so the reply can leave out the image data.
            data.Add("include_image", includeImage ? "1" : "0");

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?smartmap=1&instruction=get", data);

            if (resp?.State == 200)
            {
                SmartMapDetailResponse result = JsonHelper.ConvertAndValidate<SmartMapDetailResponse>(resp.Content.FromBase64());
                return result;
            }
            return null;
        }

        /// <summary>
        /// The result is not inspected, so the caller gets no sign of success or failure.
        /// </summary>
        public async Task DeleteDarstellung(string _ip, Darstellung darstellung)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Index", darstellung.IDKey.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&representation=1&instruction=delete", data);
        }

        /// <summary>
        /// Saves a Darstellung by create when IDKey is 0 and by edit otherwise, and returns its id,
        /// or 0 on any failure. On create the new id is written back into IDKey and Config.ID. The
        /// log line reads darstellung.Alias before any null check.
        /// </summary>
        public async Task<int> SaveDarstellung(string _ip, Darstellung darstellung)
        {
            Log.Api("SaveDarstellung " + darstellung.Alias + " " + JsonConvert.SerializeObject(darstellung.Config, Formatting.Indented));

            // Keeps SmartMapGenerated set: if the current Config says false but the config cached
            // under the previous ConfigStr says true, the flag is restored. This must run before
            // ConfigStr is overwritten below, and any error from the cache lookup is ignored.
            if (darstellung?.Config != null && !darstellung.Config.SmartMapGenerated
                && !string.IsNullOrWhiteSpace(darstellung.ConfigStr))
            {
                try
                {
                    DisplayConfig fromCache = Cache.getDisplayConfig(darstellung.ConfigStr);
                    if (fromCache?.SmartMapGenerated == true)
                        darstellung.Config.SmartMapGenerated = true;
                }
                catch { }
            }

            // ConfigStr is rebuilt from Config as Base64 JSON and sent as CONF, so later changes
            // to Config are not part of this request.
            darstellung.ConfigStr = JsonConvert.SerializeObject(darstellung.Config).ToBase64();

            if (darstellung.IDKey == 0)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Alias", darstellung.Alias);
                data.Add("CONF", darstellung.ConfigStr);

                RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&representation=1&instruction=create", data);

                if (resp?.State == 200)
                {
                    DarstellungSaveResponse r = JsonHelper.ConvertAndValidate<DarstellungSaveResponse>(resp.Content.FromBase64());
                    // A 200 reply without an id counts as failure and returns 0, leaving IDKey at
                    // 0 so the next save creates again.
                    if (r == null || r.id == 0)
                    {
                        Log.Error("SaveDarstellung: keine ID vom Server für '" + darstellung.Alias + "' erhalten");
                        return 0;
                    }
                    int resp_id = r.id;
                    Log.Api($"Darstellung ID -> {resp_id}");
                    darstellung.IDKey = resp_id;
                    // Config.ID is updated only on the local object; the CONF already sent was
                    // serialized before it.
                    darstellung.Config.ID = resp_id;
                    return resp_id;
                }
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                // Assigned after ConfigStr was built, so the CONF sent carries the Config.ID value
                // from before this line.
                darstellung.Config.ID = darstellung.IDKey;
                data.Add("Index", darstellung.IDKey.ToString());
                data.Add("Alias", darstellung.Alias);
                data.Add("CONF", darstellung.ConfigStr);

                RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&representation=1&instruction=edit", data);

                if (resp?.State == 200)
                {
                    return darstellung.IDKey;
                }
            }
            return 0;
        }

        /// <summary>
        /// Recreate runs first, so SectionName, PointConfID and Detectors reflect its result before
        /// they are sent. Create stores the returned id in IDKey; the result of an edit is ignored.
        /// </summary>
        public async Task SaveConnection(string _ip, TabCommon.Types.Connection connection)
        {
            connection.Recreate();

            if (connection.IDKey == 0)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Section", connection.SectionName);
                data.Add("IndexCon", connection.PointConfID.ToString());
                data.Add("DetectorList", connection.Detectors);

                RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&connection=1&instruction=create", data);

                if (resp?.State == 200)
                {
                    // The parsed response is used without a null check.
                    DarstellungSaveResponse r = JsonHelper.ConvertAndValidate<DarstellungSaveResponse>(resp.Content.FromBase64());
                    int resp_id = r.id;
                    connection.IDKey = resp_id;
                }
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Section", connection.SectionName);
                data.Add("IndexCon", connection.PointConfID.ToString());
                data.Add("DetectorList", connection.Detectors);
                data.Add("IDKey", connection.IDKey.ToString());

                RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&connection=1&instruction=edit", data);
                return;
            }
            return;
        }

        /// <summary>
        /// Same create/edit split as SaveConnection, with RecreateMapkeys run first and no IndexCon
        /// field.
        /// </summary>
        public async Task SaveSectionConnection(string _ip, SectionConnection connection)
        {
            connection.RecreateMapkeys();

            if (connection.IDKey == 0)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Section", connection.SectionName);
                data.Add("DetectorList", connection.Detectors);

                RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SectionConnection=1&instruction=create", data);

                if (resp?.State == 200)
                {
                    DarstellungSaveResponse r = JsonHelper.ConvertAndValidate<DarstellungSaveResponse>(resp.Content.FromBase64());
                    int resp_id = r.id;
                    connection.IDKey = resp_id;
                }
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Section", connection.SectionName);
                data.Add("DetectorList", connection.Detectors);
                data.Add("IDKey", connection.IDKey.ToString());

                RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SectionConnection=1&instruction=edit", data);
                return;
            }
            return;
        }

        /// <summary>
        /// Uses the same SetDevConfig endpoint as SetDeviceConfig, but sends APPID and Section
        /// instead of Config; the result is ignored.
        /// </summary>
        public async Task SetDisplaySection(string _ip, string _section) 
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("APPID", ID.TabID);
            data.Add("Section", _section);

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SetDevConfig=1", data);

        }

        public async Task<bool> SetDeviceConfig(string _ip, DeviceConfigRequest deviceConfigRequest)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The request object is sent as plain JSON text, not Base64 as the section payloads
            // are.
            data.Add("Config", JsonConvert.SerializeObject(deviceConfigRequest));

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SetDevConfig=1", data);

            if (resp?.State == 200)
            {
                return true;
            }

            return false;
        }

        public async Task<bool> SetAdminDeviceConfig(string _ip, int _id, DeviceConfigRequest deviceConfigRequest)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Config", JsonConvert.SerializeObject(deviceConfigRequest));
            // The id is JSON-serialized, so 5 is sent as "5".
            data.Add("DevID", JsonConvert.SerializeObject(_id));

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SetAdmDevConfig=1", data);

            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each of the three APPID calls below sends only this device's ID.TabID and returns true
        /// only for state 200.
        /// </summary>
        public async Task<bool> ActivateConfig(string _ip)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("APPID", ID.TabID);

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&ActivateConfig=1", data);
            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> ResetDevConfig(string _ip)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("APPID", ID.TabID);

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&ResetDevConfig=1", data);
            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> IncConfig(string _ip)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("APPID", ID.TabID);

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&IncConfig=1", data);
            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The list is sent as JSON, and the result is not inspected.
        /// </summary>
        public async Task SetPositions(string _ip, List<Standort> _positons)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Standorte", JsonConvert.SerializeObject(_positons));

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SetPosition=1", data);
        }

        /// <summary>
        /// Both branches return, so the caller never learns whether the delete succeeded.
        /// </summary>
        public async Task DeleteConnection(string _ip, TabCommon.Types.Connection connection)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("IDKey", connection.IDKey.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&connection=1&instruction=delete", data);
            if (resp?.State == 200)
            {
                return;
            }
            return;
        }

        /// <summary>
        /// Like DeleteConnection, but for a SectionConnection, and likewise without a result.
        /// </summary>
        public async Task DeleteSectionConnection(string _ip, SectionConnection connection)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("IDKey", connection.IDKey.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&SectionConnection=1&instruction=delete", data);
            if (resp?.State == 200)
            {
                return;
            }
            return;
        }

        /// <summary>
        /// Adds check to the caller's own dictionary, so passing the same dictionary twice, or one
        /// that already holds check, throws ArgumentException from Add. A null _data becomes a
        /// dictionary holding only check.
        /// </summary>
        public async Task<RequestResult> ExecuteEncryptedAsync(string _ip, string _resource, Dictionary<string, string> _data = null)
        {
            if (_data == null)
            {
                _data = new Dictionary<string, string>();
            }
            _data.Add("check", DecryptionValidCheck);
            string content = JsonConvert.SerializeObject(_data);
            return await ExecuteEncryptedRequest(_ip, _resource, content);
        }

        private void GetService(string _host)
        {

        }

        /// <summary>
        /// With no remembered path for the origin, "publicApi.php?Handshake=2" resolves to
        /// "/websites/WebServer/publicApi.php?Handshake=2"; with root remembered, to
        /// "/publicApi.php?Handshake=2".
        /// </summary>
        private string ResolveApiResource(string resource, string origin)
        {
            return SelectApiPath(origin) + resource;
        }

        /// <summary>
        /// A new iterator is taken for each request, its IV is used for encryption, and the
        /// iterator goes out as IT. The reply is decrypted with the IV for the same iterator, so
        /// both must refer to one iterator. The password is converted to 16 bytes for encryption
        /// but handed to the decryptor as the provider's string.
        /// </summary>
        private async Task<RequestResult> ExecuteEncryptedRequest(string _ip, string _resource, string _jsonData)
        {
            try
            {
                Uri apiTarget = BuildApiTarget(_ip);
                // The client is looked up by scheme, host and port, while the resource carries the
                // selected base path.
                RestClient client = RestClientFactory.GetClient(apiTarget.GetLeftPart(UriPartial.Authority));
                int it = m_securityprovider.GetNewIterator();
                byte[] password = m_securityprovider.GetPassword().StringTo16Bytes();
                byte[] ivbytes = m_securityprovider.GetIV(it);
                string content = _jsonData.EncryptStringToBase64_Aes(password, ivbytes);

                RestRequest request = new RestRequest(ResolveApiResource(_resource, apiTarget.GetLeftPart(UriPartial.Authority)), Method.Post)
                    {
                        AlwaysMultipartFormData = true
                    }
                    .AddCookie("Token", Token, "/", apiTarget.Host)
                    .AddParameter("IT", it.ToString())
                    .AddParameter("CONTENT", content);

                Log.Api("Request: " + _resource);

                // Times only the network round trip, not encryption or decryption, and feeds the
                // quality provider even when the HTTP status is an error.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                
                RestResponse response = await client.ExecuteAsync(request);
                
                stopwatch.Stop();
                m_connectionqualityProvider.setLastWaitTime(stopwatch.ElapsedMilliseconds);
                
                if (response.IsSuccessful)
                {
                    // A successful HTTP reply may still give null if decryption or validation
                    // yields no valid RequestResult, which is why callers test resp?.State.
                    RequestResult result = JsonHelper.ConvertAndValidate<RequestResult>(response.Content.DecryptFromBase64String(m_securityprovider.GetPassword(), m_securityprovider.GetIV(it)));
                    Log.Api($"Response: {result?.State}");
                    return result;
                }
                else
                {
                    Log.Api($"Response: {response.StatusCode}, {response.Content}, ErrorMessage: {response.ErrorMessage}");
                    // Transport or HTTP failures become a RequestResult whose State is the HTTP
                    // status code and whose Content is empty, so callers see them as non-200.
                    return new RequestResult() { State = (int)response.StatusCode, Content = "" };
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null on any non-200 state.
        /// </summary>
        public async Task<ConfigRequestResult> GetConfig(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "publicApi.php?Handshake=3");

            if (resp?.State == 200)
            {
                ConfigRequestResult conf = JsonHelper.ConvertAndValidate<ConfigRequestResult>(resp.Content.FromBase64());
                Log.Api("Config: " + JsonConvert.SerializeObject(conf, Formatting.Indented));
                return conf;
            }
            return null;
        }

        public async Task<GetLevelResponse> GetLevels(string _ip)
        {
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&GetLevels=1");

            if (resp?.State == 200)
            {
                // Levels come as a map from an integer key to LevelInfo, wrapped in
                // GetLevelResponse; non-200 gives null.
                Dictionary<int, LevelInfo> conf = JsonHelper.ConvertAndValidate<Dictionary<int, LevelInfo>>(resp.Content.FromBase64());
                Log.Api("Levels: " + JsonConvert.SerializeObject(conf, Formatting.Indented));
                return new GetLevelResponse() { Levels = conf };
            }
            return null;
        }

        public async Task<bool> CreateFileData(string _ip, FileData _file)
        {
            // The whole FileData, including its Base64 Data, is serialized to JSON and
            // Base64-encoded again as one field.
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?file=1&instruction=create", new Dictionary<string, string>()
            {
                {"FileData", JsonConvert.SerializeObject(_file).ToBase64()}
            });

            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> DeleteFileData(string _ip, FileData _file)
        {
            // Deletion is by "Name.Extension", as in GetFileData.
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?file=1&instruction=delete", new Dictionary<string, string>()
            {
                {"FileName", _file.Name + "." + _file.Extension}
            });
            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The four numbers identify the event to reprint and are sent as decimal strings.
        /// </summary>
        public async Task<bool> PrintEvent(string _ip, int _bmz, int _gruppe, int _melder, int _typ)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("bmz", _bmz.ToString());
            data.Add("gruppe", _gruppe.ToString());
            data.Add("melder", _melder.ToString());
            data.Add("typ", _typ.ToString());

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&ReprintEvent=1", data);

            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> PrintAllEvents(string _ip)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            // The dictionary stays empty here, so only check is sent.
            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&ReprintAllEvents=1", data);

            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> PrintTest(string _ip)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?&PrintTest=1", data);

            if (resp?.State == 200)
            {
                return true;
            }
            return false;
        }

        public Task<DisplayInfo> GetDisplayInfo(string _ip)
        {
            return GetDisplayInfo(_ip, CancellationToken.None);
        }

        /// <summary>
        /// Unencrypted: the reply is parsed as plain JSON rather than Base64, and is logged before
        /// the status check. Only HTTP 200 yields a result.
        /// </summary>
        public async Task<DisplayInfo> GetDisplayInfo(string _ip, CancellationToken cancellationToken)
        {
            RestResponse result = await PostRequest(_ip, $"publicApi.php?Handshake=4", cancellationToken, null).ConfigureAwait(false);
            Log.Api(result.Content);
            if (result.StatusCode == HttpStatusCode.OK)
            {
                DisplayInfo info = JsonHelper.ConvertAndValidate<DisplayInfo>(result.Content);
                return info;
            }
            return null;
        }

        public async Task<List<DeviceInfo>> GetDeviceList(string _ip)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();

            RequestResult resp = await ExecuteEncryptedAsync(_ip, "ApiCallsTableau.php?GetDevices=1", data);

            if (resp?.State == 200)
            {
                return JsonHelper.ConvertAndValidate<List<DeviceInfo>>(resp.Content.FromBase64());
            }

            return null;
        }

        /// <summary>
        /// The body is returned whatever the status, so an error page comes back as if it were the
        /// key.
        /// </summary>
        public async Task<string> GetPublicKey(string _ip)
        {
            RestResponse result = await PostRequest(_ip, $"publicApi.php?Handshake=5");
            Log.Api(result.Content);
            return result.Content;
        }

        /// <summary>
        /// The login JSON is encrypted with the provider's public encryptor and sent Base64-encoded
        /// as CONTENT. The reply is parsed as plain JSON whatever the HTTP status.
        /// </summary>
        public async Task<RequestResult> LoginWithPublicKey(string _ip, string _json)
        {
            string base64Encrypted = Convert.ToBase64String(m_securityprovider.GetPublicEncryptor().Encrypt(Encoding.UTF8.GetBytes(_json), false));

            RestResponse response = await PostRequest(_ip, $"publicApi.php?Handshake=1", KV("CONTENT", base64Encrypted));
            RequestResult reqResult = JsonHelper.ConvertAndValidate<RequestResult>(response.Content);
            return reqResult;
        }

        public Task<byte[]> GetApplication(string _ip)
        {
            return GetApplication(_ip, CancellationToken.None);
        }

        /// <summary>
        /// The whole body is buffered in RawBytes with no size limit and no status check;
        /// DownloadApplicationAsync streams with a limit.
        /// </summary>
        public async Task<byte[]> GetApplication(string _ip, CancellationToken cancellationToken)
        {
            RestResponse response = await PostRequest(_ip, $"publicApi.php?ApplicationDownload=1", cancellationToken, null).ConfigureAwait(false);
            return response.RawBytes;
        }

        private static Uri BuildApiTarget(string address)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(address, nameof(address));

            string value = address.Trim();
            if (!value.Contains("://", StringComparison.Ordinal))
                value = Uri.UriSchemeHttp + Uri.SchemeDelimiter + value;

            if (!Uri.TryCreate(value, UriKind.Absolute, out Uri uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                || string.IsNullOrEmpty(uri.Host)
                || !string.IsNullOrEmpty(uri.UserInfo)
                || uri.AbsolutePath != "/"
                || !string.IsNullOrEmpty(uri.Query)
                || !string.IsNullOrEmpty(uri.Fragment))
            {
                throw new ArgumentException("Expected an HTTP or HTTPS server address without credentials, path, query or fragment.", nameof(address));
            }

            return uri;
        }

        /// <summary>
        /// Besides returning the path, this marks origin as current and sets m_apiBasePath to its
        /// remembered path or null, which is what IsNewGeneration reads. An unknown origin returns
        /// the legacy path.
        /// </summary>
        private string SelectApiPath(string origin)
        {
            lock (m_apiPathLock)
            {
                m_apiOrigin = origin;
                m_apiBasePath = m_apiPaths.TryGetValue(origin, out string selected)
                    ? selected
                    : null;
                return m_apiBasePath ?? LegacyApiBasePath;
            }
        }

        /// <summary>
        /// With a responseWriter the request switches to headers-read mode so the writer can stream
        /// the body itself. An exception from the writer is captured and rethrown with its original
        /// stack after ExecuteAsync, because RestSharp would otherwise only store it in the
        /// response. Cancellation is checked first, so a cancelled token surfaces as
        /// OperationCanceledException rather than a writer error. A cancellation stored as
        /// ErrorException is rethrown, and other transport errors are returned inside the response.
        /// </summary>
        private async Task<RestResponse> PostRequestWithBasePath(string baseUrl, string basePath, string url, CancellationToken cancellationToken, Func<HttpResponseMessage, RestRequest, RestResponse> responseWriter, params KeyValuePair<string, string>[] parameter)
        {
            RestClient client = RestClientFactory.GetClient(baseUrl);
            RestRequest request = new RestRequest(basePath + url, Method.Post)
            {
                AlwaysMultipartFormData = true
            };
            ExceptionDispatchInfo writerError = null;
            if (responseWriter != null)
            {
                request.CompletionOption = HttpCompletionOption.ResponseHeadersRead;
                request.AdvancedResponseWriter = (message, originalRequest) =>
                {
                    try
                    {
                        return responseWriter(message, originalRequest);
                    }
                    catch (Exception ex)
                    {
                        writerError = ExceptionDispatchInfo.Capture(ex);
                        throw;
                    }
                };
            }
            foreach (KeyValuePair<string, string> kvp in parameter)
            {
                request.AddParameter(kvp.Key, kvp.Value);
            }
            RestResponse result = await client.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            writerError?.Throw();
            if (result.ErrorException is OperationCanceledException canceled)
            {
                throw canceled;
            }
            return result;
        }

        private Task<RestResponse> PostRequest(string _ip, string url, params KeyValuePair<string, string>[] parameter)
        {
            return PostRequest(_ip, url, CancellationToken.None, null, parameter);
        }

        /// <summary>
        /// An unknown origin is tried with the legacy path first; on 404 the same request is
        /// repeated against the root path. The path used is remembered only if the final response
        /// succeeded, so an origin that failed on both paths is probed again next time. Once root
        /// is remembered there is no fallback, but a remembered legacy path that later answers 404
        /// still falls back and can switch to root.
        /// </summary>
        private async Task<RestResponse> PostRequest(string _ip, string url, CancellationToken cancellationToken, Func<HttpResponseMessage, RestRequest, RestResponse> responseWriter, params KeyValuePair<string, string>[] parameter)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string origin = BuildApiTarget(_ip).GetLeftPart(UriPartial.Authority);
            string apiPath = SelectApiPath(origin);
            RestResponse response = await PostRequestWithBasePath(origin, apiPath, url, cancellationToken, responseWriter, parameter).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound && apiPath != NewApiBasePath)
            {
                apiPath = NewApiBasePath;
                // A responseWriter runs on both attempts; the download writer copies only on a
                // success status, so the 404 answer writes nothing to the destination.
                response = await PostRequestWithBasePath(origin, apiPath, url, cancellationToken, responseWriter, parameter).ConfigureAwait(false);
                Log.Api("Detected new generation server");
            }

            lock (m_apiPathLock)
            {
                if (response.IsSuccessful)
                {
                    m_apiPaths[origin] = apiPath;
                    // m_apiBasePath is updated only if this origin is still the current one,
                    // because another call may have selected a different origin meanwhile.
                    if (string.Equals(m_apiOrigin, origin, StringComparison.OrdinalIgnoreCase))
                    {
                        m_apiBasePath = apiPath;
                    }
                }
            }

            return response;
        }

        private KeyValuePair<string, string> KV(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        /// <summary>
        /// Streams the application into destination, checking the size before and during the copy.
        /// RestClientFactory.RequestTimeout covers the whole transfer through a token linked to the
        /// caller's. A failed status throws HttpRequestException, exceeding the limit throws
        /// InvalidDataException, and cancellation or timeout throws OperationCanceledException.
        /// Bytes already written are left in destination on failure.
        /// </summary>
        public async Task DownloadApplicationAsync(string address, Stream destination, long maximumBytes, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(destination, nameof(destination));
            if (!destination.CanWrite)
            {
                throw new ArgumentException("The destination must be writable.", nameof(destination));
            }
            if (maximumBytes <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumBytes));
            }
            using CancellationTokenSource timeout = CancellationTokenSource
                .CreateLinkedTokenSource(cancellationToken);
            timeout.CancelAfter(RestClientFactory.RequestTimeout);
            CancellationToken transferToken = timeout.Token;
            // Runs on the thread pool with the transfer token, so a token cancelled before start
            // cancels the task without a request.
            RestResponse result = await Task.Run(() =>
                PostRequest(
                    address,
                    "publicApi.php?ApplicationDownload=1",
                    transferToken,
                    (message, request) =>
                    {
                        if (message.IsSuccessStatusCode)
                        {
                            // The response writer is synchronous, so the async copy is waited on
                            // here; its exceptions go through the writer capture in
                            // PostRequestWithBasePath.
                            CopyApplicationAsync(message, destination, maximumBytes, transferToken)
                                .GetAwaiter().GetResult();
                        }

                        // The body was consumed by the copy, so the response built here carries
                        // only status information.
                        RestResponse response = new RestResponse(request)
                        {
                            StatusCode = message.StatusCode,
                            StatusDescription = message.ReasonPhrase,
                            ResponseStatus = ResponseStatus.Completed,
                            IsSuccessStatusCode = message.IsSuccessStatusCode
                        };
                        return response;
                    }),
                transferToken).ConfigureAwait(false);
            if (!result.IsSuccessful)
            {
                throw new HttpRequestException(
                    "Application download failed.",
                    result.ErrorException);
            }
        }

        /// <summary>
        /// Rejects a declared Content-Length above the limit before reading anything, then checks
        /// each chunk before writing it. With maximumBytes 100000 and 81920 bytes already written,
        /// a 20000-byte read exceeds the remaining 18080 and throws before the write, so
        /// destination never receives more than maximumBytes from this call.
        /// </summary>
        private static async Task CopyApplicationAsync(
            HttpResponseMessage response,
            Stream destination,
            long maximumBytes,
            CancellationToken cancellationToken)
        {
            if (response.Content.Headers.ContentLength is { } contentLength
                && contentLength > maximumBytes)
            {
                throw new InvalidDataException("The application exceeds the download size limit.");
            }
            using Stream source = await response.Content
                .ReadAsStreamAsync(cancellationToken)
                .ConfigureAwait(false);
            byte[] buffer = new byte[81920];
            long totalBytes = 0;
            int bytesRead;
            while ((bytesRead = await source
                .ReadAsync(buffer.AsMemory(), cancellationToken)
                .ConfigureAwait(false)) != 0)
            {
                // Comparing against the remaining room instead of adding totalBytes and bytesRead
                // keeps the check free of overflow for limits near long.MaxValue.
                if (bytesRead > maximumBytes - totalBytes)
                {
                    throw new InvalidDataException("The application exceeds the download size limit.");
                }
                await destination
                    .WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken)
                    .ConfigureAwait(false);
                totalBytes += bytesRead;
            }
        }
    }
}
