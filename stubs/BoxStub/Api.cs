// Stand-in for the box: one handler per encrypted call of TabCommon's ApiCalls, working on the
// data in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxStub
{
    public partial class Box
    {
        /// <summary>
        /// What the box printed (ReprintEvent, ReprintAllEvents, PrintTest), one line each.
        /// </summary>
        public List<string> Printouts { get; } = new List<string>();

        public int ConfID => (int)Data["ConfID"];

        private JArray List(string _name) => (JArray)Data[_name];

        private static string B64(JToken _value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(_value.ToString(Formatting.None)));

        private static JObject FromB64(string _value) => JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(_value)));

        private static JObject Find(JArray _list, string _key, string _value) =>
            _list.OfType<JObject>().FirstOrDefault(o => (string)o[_key] == _value);

        private string Call(Session _session, HashSet<string> _query, Dictionary<string, string> _data, ref int _state)
        {
            string Get(string key) => _data.TryGetValue(key, out string value) ? value : null;
            bool Is(string key) => _query.Contains(key);
            string instruction = _query.FirstOrDefault(q => q.StartsWith("instruction="))?.Substring(12);
            JObject device = Find(List("Devices"), "APUN", _session.AppId);

            if (Is("Handshake=2"))
                return B64(Ping(_session, Get("sendeventdirect") == "1"));
            if (Is("Handshake=3"))
                return B64(Config(device));
            if (Is("GetLevels=1"))
                return B64(Data["Levels"]);
            if (Is("file=1"))
                return FileCall(instruction, _data, ref _state);
            if (Is("GetBereiche=1"))
                return B64(new JArray(List("Sections").Select(s => new JObject
                {
                    ["file_id"] = s["file_id"], ["DocGroup"] = s["DocGroup"], ["FileTags"] = s["FileTags"],
                    ["CanvasBackgroundMode"] = s["CanvasBackgroundMode"], ["CanvasBackgroundColor"] = s["CanvasBackgroundColor"],
                    ["Description"] = s["Description"], ["sha256"] = Crypto.Sha256(Convert.FromBase64String((string)s["Data"]))
                })));
            if (Is("ViewFile=1"))
            {
                JObject section = Find(List("Sections"), "DocGroup", Encoding.UTF8.GetString(Convert.FromBase64String(Get("Section"))));
                _state = section == null ? 404 : 200;
                return (string)section?["Data"];
            }
            if (Is("section=1"))
                return SectionCall(instruction, _data, ref _state);
            if (Is("representation=1"))
                return Crud("Representations", "Index", instruction, _data, ref _state, ("Alias", "Alias"), ("CONF", "ConfigStr"));
            if (Is("connection=1"))
                return Crud("Connections", "IDKey", instruction, _data, ref _state, ("Section", "SectionName"), ("IndexCon", "PointConfID"), ("DetectorList", "Detectors"));
            if (Is("SectionConnection=1"))
                return Crud("SectionConnections", "IDKey", instruction, _data, ref _state, ("Section", "SectionName"), ("DetectorList", "Detectors"));
            if (Is("AllDetectors=1"))
                return B64(List("Detectors"));
            if (Is("GetEventInfo=1"))
                return EventInfo(Get("mapkey"), int.Parse(Get("code")), ref _state);
            if (Is("custombuttons=1"))
                return CustomButtonCall(instruction, _data, ref _state);
            if (Is("smartmap=1") && instruction == "list_all_json")
                return B64(List("SmartMaps"));
            if (Is("smartmap=1") && instruction == "get")
                return SmartMapDetail(Get("mapkey"), Get("include_image") == "1", ref _state);
            if (Is("GetVirtualAreas=1"))
                return B64(Data["VirtualAreas"]);
            if (Is("SetDevConfig=1"))
                return SetDeviceConfig(device, Get("Config"), Get("Section"));
            if (Is("SetAdmDevConfig=1"))
            {
                device = Find(List("Devices"), "id", Get("DevID"));
                _state = device == null ? 404 : 200;
                return device == null ? "" : SetDeviceConfig(device, Get("Config"), null);
            }
            if (Is("ActivateConfig=1") || Is("ResetDevConfig=1"))
            {
                device["Activated"] = Is("ActivateConfig=1");
                if (Is("ResetDevConfig=1"))
                    device["DEVCONF"] = null;
                Data["ConfID"] = ConfID + 1;
                return "";
            }
            if (Is("IncConfig=1"))
            {
                Data["ConfID"] = ConfID + 1;
                return "";
            }
            if (Is("SetPosition=1"))
            {
                JObject conf = DeviceConf(device);
                conf["Standorte"] = JArray.Parse(Get("Standorte"));
                device["DEVCONF"] = B64(conf);
                return "";
            }
            if (Is("GetDevices=1"))
                return B64(new JArray(List("Devices").Select(d => new JObject(((JObject)d).Properties().Where(p => p.Name != "Activated")))));
            if (Is("ReprintEvent=1"))
                return Print($"Ereignis {Get("bmz")}-{Get("gruppe")}/{Get("melder")} Typ {Get("typ")}");
            if (Is("ReprintAllEvents=1"))
            {
                foreach (JObject ev in m_events)
                    Print($"Ereignis {ev["bmzNr"]}-{ev["gruppe"]}/{ev["melder"]} Typ {ev["typ"]} {ev["text"]}");
                return "";
            }
            if (Is("PrintTest=1"))
                return Print("Testdruck");

            _state = 404;
            return "";
        }

        private string Print(string _line)
        {
            Printouts.Add(_line);
            Logged?.Invoke("Druck: " + _line);
            return "";
        }

        /// <summary>
        /// The session state; with _events the current events, encrypted with the event password
        /// and framed as "&lt;?LENGTH[BASE64]?&gt;".
        /// </summary>
        private JObject Ping(Session _session, bool _events)
        {
            var result = new JObject { ["state"] = "OK", ["ConfID"] = ConfID, ["EventPass"] = _session.EventPass, ["EventKey"] = m_historyId };
            if (_events)
            {
                var json = new JObject
                {
                    ["EventInfo"] = new JObject { ["HistoryID"] = m_historyId, ["Events"] = new JArray(m_events) },
                    ["ExploreTime"] = ExploreTime
                };
                string encrypted = Crypto.Encrypt(json.ToString(Formatting.None), Crypto.Key(_session.EventPass), new byte[16]);
                result["Events"] = $"<?{encrypted.Length}[{encrypted}]?>";
            }
            return result;
        }

        /// <summary>
        /// The box's configuration; a device whose own configuration is activated gets that.
        /// </summary>
        private JObject Config(JObject _device)
        {
            bool own = (bool?)_device["Activated"] == true && _device["DEVCONF"]?.Type == JTokenType.String;
            string section = (string)_device["DocGroup"];
            return new JObject
            {
                ["ConfID"] = ConfID, ["DeviceName"] = Data["DeviceName"], ["UsedCodes"] = Data["UsedCodes"], ["LevelName"] = Data["LevelName"],
                ["Section"] = string.IsNullOrEmpty(section) ? Data["Section"] : section,
                ["config"] = own ? DeviceConf(_device) : Data["config"]
            };
        }

        private JObject DeviceConf(JObject _device) =>
            _device["DEVCONF"]?.Type == JTokenType.String ? FromB64((string)_device["DEVCONF"]) : (JObject)Data["config"].DeepClone();

        private string SetDeviceConfig(JObject _device, string _config, string _section)
        {
            if (_config != null)
            {
                JObject request = JObject.Parse(_config);
                JObject conf = DeviceConf(_device);
                conf["AdminMode"] = request["AdminMode"];
                conf["MultiSection"] = request["MultiSection"];
                conf["LevelID"] = request["LevelID"];
                conf["Standorte"] = request["PosConf"];
                conf["Data"] = request["Data"];
                _device["DEVCONF"] = B64(conf);
                _device["CLEARNAME"] = request["ClearName"];
                _device["ALLOWED"] = request["Allowed"];
                _section = (string)request["Section"];
            }
            if (_section != null)
                _device["DocGroup"] = _section;
            return "";
        }

        private void EnsureDevice(string _appId)
        {
            if (Find(List("Devices"), "APUN", _appId) == null)
                List("Devices").Add(new JObject
                {
                    ["id"] = m_nextId++, ["APUN"] = _appId, ["ALLOWED"] = true, ["CLEARNAME"] = "", ["Monitored"] = false,
                    ["START"] = DateTime.Now, ["DEVCONF"] = null, ["DocGroup"] = ""
                });
        }

        private string FileCall(string _instruction, Dictionary<string, string> _data, ref int _state)
        {
            JArray files = List("Files");
            JObject Named(string fileName) => files.OfType<JObject>().FirstOrDefault(f => $"{f["Name"]}.{f["Extension"]}" == fileName);
            JObject WithHash(JObject file, bool withData)
            {
                var result = (JObject)file.DeepClone();
                byte[] content = Convert.FromBase64String((string)file["Data"] ?? "");
                result["Hash"] = Crypto.Sha1(content);
                result["Size_B"] = content.Length;
                if (!withData)
                    result.Remove("Data");
                return result;
            }

            switch (_instruction)
            {
                case "list":
                    return B64(new JArray(files.Select(f => WithHash((JObject)f, false))));
                case "get":
                    JObject file = Named(_data["FileName"]);
                    _state = file == null ? 404 : 200;
                    return file == null ? "" : B64(WithHash(file, true));
                case "create":
                    JObject created = FromB64(_data["FileData"]);
                    Named($"{created["Name"]}.{created["Extension"]}")?.Remove();
                    created.Remove("Hash");
                    files.Add(created);
                    return "";
                case "delete":
                    JObject deleted = Named(_data["FileName"]);
                    _state = deleted == null ? 404 : 200;
                    deleted?.Remove();
                    return "";
            }
            _state = 404;
            return "";
        }

        private string SectionCall(string _instruction, Dictionary<string, string> _data, ref int _state)
        {
            JArray sections = List("Sections");
            if (_instruction == "create")
            {
                JObject file = FromB64(_data["FileData"]);
                string docGroup = string.IsNullOrEmpty((string)file["DocGroup"]) ? (string)file["Name"] : (string)file["DocGroup"];
                var section = new JObject
                {
                    ["file_id"] = m_nextId++, ["DocGroup"] = docGroup, ["Extension"] = file["Extension"], ["FileTags"] = "",
                    ["CanvasBackgroundMode"] = 0, ["CanvasBackgroundColor"] = null, ["Description"] = file["Description"], ["Data"] = file["Data"]
                };
                sections.Add(section);
                return B64(new JObject
                {
                    ["file_id"] = section["file_id"], ["Name"] = docGroup, ["Hash"] = Crypto.Sha256(Convert.FromBase64String((string)file["Data"]))
                });
            }

            JObject found = Find(sections, "file_id", _data["file_id"]);
            if (found == null)
            {
                _state = 404;
                return "";
            }
            switch (_instruction)
            {
                case "get":
                    return B64(new JObject
                    {
                        ["Name"] = found["DocGroup"], ["Extension"] = found["Extension"], ["Data"] = found["Data"], ["Type"] = 0,
                        ["Hash"] = Crypto.Sha256(Convert.FromBase64String((string)found["Data"]))
                    });
                case "delete":
                    found.Remove();
                    return "";
                case "edit":
                    foreach (string key in new[] { "Description", "FileTags" })
                        if (_data.ContainsKey(key))
                            found[key] = _data[key];
                    if (_data.ContainsKey("CanvasBackgroundMode"))
                        found["CanvasBackgroundMode"] = int.Parse(_data["CanvasBackgroundMode"]);
                    if (_data.ContainsKey("CanvasBackgroundColor"))
                        found["CanvasBackgroundColor"] = uint.Parse(_data["CanvasBackgroundColor"]);
                    if (_data.ContainsKey("FileData"))
                        found["Data"] = FromB64(_data["FileData"])["Data"];
                    return "";
            }
            _state = 404;
            return "";
        }

        /// <summary>
        /// get, create, edit and delete on one list; a new entry gets a new IDKey, which create
        /// answers as {"id": ...}.
        /// </summary>
        private string Crud(string _list, string _idParam, string _instruction, Dictionary<string, string> _data, ref int _state, params (string param, string field)[] _fields)
        {
            JArray list = List(_list);
            void Fill(JObject target)
            {
                foreach (var (param, field) in _fields)
                    if (_data.TryGetValue(param, out string value))
                        target[field] = field == "PointConfID" ? (JToken)int.Parse(value) : value;
            }

            if (_instruction == "get")
                return B64(list);
            if (_instruction == "create")
            {
                var created = new JObject { ["IDKey"] = m_nextId++ };
                Fill(created);
                list.Add(created);
                return B64(new JObject { ["id"] = created["IDKey"] });
            }
            JObject found = Find(list, "IDKey", _data.TryGetValue(_idParam, out string id) ? id : null);
            if (found == null)
                _state = 404;
            else if (_instruction == "edit")
                Fill(found);
            else if (_instruction == "delete")
                found.Remove();
            else
                _state = 404;
            return "";
        }

        private string EventInfo(string _mapkey, int _code, ref int _state)
        {
            JObject detector = Find(List("Detectors"), "mapKey", _mapkey);
            if (detector == null)
            {
                _state = 404;
                return "";
            }
            return B64(new JObject
            {
                ["bmz"] = detector["bmz"], ["gruppe"] = detector["gruppe"], ["melder"] = detector["melder"], ["link"] = detector["link"],
                ["text"] = detector["text"], ["eventCode"] = _code, ["dateTime"] = DateTime.Now.ToString("s")
            });
        }

        private string CustomButtonCall(string _instruction, Dictionary<string, string> _data, ref int _state)
        {
            if (_instruction == "list")
                return B64(Data["CustomButtons"]);
            if (_instruction == "get")
                return B64(List("CustomButtonStates"));
            if (_instruction == "set")
            {
                JObject state = Find(List("CustomButtonStates"), "Index", _data["button_id"]);
                JToken button = Data["CustomButtons"]["Groups"].SelectMany(g => g["Buttons"]).FirstOrDefault(b => (string)b["Index"] == _data["button_id"]);
                if (state == null || button == null)
                    _state = 404;
                else if (((bool?)button["pin_required"] ?? (bool?)button["pin_requiered"]) == true && string.IsNullOrEmpty(_data["pin"]))
                    _state = 403;
                else
                    state["buttonstate"] = state["led"] = _data["state"] == "1" || _data["state"] == "on" || _data["state"] == "true";
                return "";
            }
            _state = 404;
            return "";
        }

        private string SmartMapDetail(string _mapkey, bool _includeImage, ref int _state)
        {
            var detail = (JObject)Data["SmartMapDetails"][_mapkey]?.DeepClone();
            if (detail == null)
            {
                _state = 404;
                return "";
            }
            if (!_includeImage && detail["image"] is JObject image)
                image.Remove("content_base64");
            return B64(detail);
        }
    }
}
