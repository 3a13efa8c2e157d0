// The configuration area of the device stand-in: the parameter table, seeded from the defaults of the device's spec (the
// configurator's Configuration XML, read here with XDocument), and the keyword that guards it. Text protocol (FmbDevice.cs):
//   cfg_readcfg -> <READCFG>\r <id>:<value>\r ... <READCFG_END>cfg_count:<n>\r 23,28,20,0,13 (the stored values)
//   cfg_setparam:<id>:<value>;... -> <SETPARAM_RESULT>:<count set>; the values wait for cfg_store. A command holding an unknown
//       id or a value the spec refuses (type, Min/Max, TextMaxLength) sets nothing, drops the waiting values and answers 0
//   cfg_store -> <STORE_RESULT>:0 (the waiting values are stored), 1 when refused
//   cfg_default -> <ok> (the spec defaults wait for cfg_store)
//   cfg_keyword_set:k:repeat, _enter:k, _change:old:new, _remove, _status, _unlock:code
//       -> <KEYWORD>:success,secured,authorized,locked,retries   (1/0; retries = wrong keywords left before the lock)
//   cfg_keyword_unlockcode -> <UNLCKCODE>:<code>
// While a keyword is set and not entered on the current link (a new connection locks again), the configuration commands are refused:
// the read answers <READCFG_LOCKED> and the terminator, set answers 0, store 1, default <ERROR>:locked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public sealed partial class FmbDevice
    {
        private const int KeywordRetries = 5;
        private const string DumpEnd = "\u0017\u001c\u0014\0\r";
        private static readonly Regex DataAcquisitionName = new Regex("^(Home|Roaming|Unknown)(MinPeriod|MinDistance|MinAngle|MinSpeedDelta|MinSavedRecords|SendPeriod)(OnStop|Moving)$");
        private static readonly string[] DataAcquisitionFields = { "MinPeriod", "MinDistance", "MinAngle", "MinSpeedDelta", "MinSavedRecords", "SendPeriod" };
        private static readonly string[] IoFields = { "Priority", "Operand", "HighLevel", "LowLevel", "EventOnly", "AveragingConstant" };
        private static readonly string[] GeozoneFields = { "Priority", "GenerateEvent", "EventualRecords", "FrameBorder", "ShapeType", "Radius", "LongitudeX1", "LatitudeY1", "LongitudeX2", "LatitudeY2", "Overspeeding", "MaxSpeed" };

        private readonly object _configurationSync = new object();
        private Dictionary<int, XElement> _spec;
        private Dictionary<int, string> _stored;
        private readonly Dictionary<int, string> _waiting = new Dictionary<int, string>();
        private int _keywordEnteredOn = -1;

        /// <summary>The spec whose defaults seed the table; by default Configurations/&lt;HwVersion&gt;_&lt;FirmwareVersion&gt;_&lt;SpecId&gt;.xml beside the program.</summary>
        public string SpecFile { get; set; }

        /// <summary>The keyword; empty when none is set.</summary>
        public string Keyword { get; set; } = string.Empty;

        public int KeywordRetriesLeft { get; private set; } = KeywordRetries;

        private const string UnlockCode = "20416873";

        /// <summary>The stored parameter values: id -> value as the text protocol carries it.</summary>
        public IReadOnlyDictionary<int, string> Parameters
        {
            get { lock (_configurationSync) { return new Dictionary<int, string>(Stored()); } }
        }

        /// <summary>The spec defaults: id -> value.</summary>
        public IReadOnlyDictionary<int, string> DefaultParameters
        {
            get { lock (_configurationSync) { Stored(); return _spec.ToDictionary(x => x.Key, x => Default(x.Value)); } }
        }

        private bool ConfigurationLocked => Keyword.Length > 0 && _keywordEnteredOn != ConnectionCount;

        partial void AddConfigurationHandlers()
        {
            _textHandlers["cfg_readcfg"] = args => Configuration(ReadConfiguration);
            _textHandlers["cfg_setparam"] = args => Configuration(() => SetParameters(args));
            _textHandlers["cfg_store"] = args => Configuration(StoreConfiguration);
            _textHandlers["cfg_default"] = args => Configuration(ResetToDefaults);
            _textHandlers["cfg_keyword_set"] = args => KeywordCommand(args, 2, k => Keyword.Length == 0 && k[0].Length > 0 && k[0] == k[1], k => Keyword = k[0]);
            _textHandlers["cfg_keyword_enter"] = args => KeywordCommand(args, 1, k => Keyword.Length > 0 && k[0] == Keyword, k => { });
            _textHandlers["cfg_keyword_change"] = args => KeywordCommand(args, 2, k => Keyword.Length > 0 && k[0] == Keyword && k[1].Length > 0, k => Keyword = k[1]);
            _textHandlers["cfg_keyword_remove"] = args => KeywordCommand(args, 0, k => Keyword.Length > 0 && !ConfigurationLocked, k => Keyword = string.Empty);
            _textHandlers["cfg_keyword_status"] = args => Configuration(() => KeywordReply(true));
            _textHandlers["cfg_keyword_unlock"] = args => Configuration(() => UnlockKeyword(args));
            _textHandlers["cfg_keyword_unlockcode"] = args => "<UNLCKCODE>:" + UnlockCode + "\r";
        }

        private string Configuration(Func<string> handler)
        {
            lock (_configurationSync)
            {
                return handler();
            }
        }

        private string ReadConfiguration()
        {
            if (ConfigurationLocked)
            {
                return "<READCFG_LOCKED>" + DumpEnd;
            }
            var dump = new StringBuilder("<READCFG>\r");
            foreach (var parameter in Stored().OrderBy(x => x.Key))
            {
                dump.Append(parameter.Key).Append(':').Append(parameter.Value).Append('\r');
            }
            return dump.Append("<READCFG_END>cfg_count:").Append(_stored.Count).Append('\r').Append(DumpEnd).ToString();
        }

        private string SetParameters(string args)
        {
            var values = new Dictionary<int, string>();
            foreach (string entry in args.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = entry.IndexOf(':');
                if (ConfigurationLocked || colon < 0 || !int.TryParse(entry.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out int id)
                    || !Stored().ContainsKey(id) || !Accepts(_spec[id], entry.Substring(colon + 1)))
                {
                    _waiting.Clear();
                    return "<SETPARAM_RESULT>:0\r";
                }
                values[id] = entry.Substring(colon + 1);
            }
            foreach (var value in values)
            {
                _waiting[value.Key] = value.Value;
            }
            return "<SETPARAM_RESULT>:" + values.Count + "\r";
        }

        private string StoreConfiguration()
        {
            if (ConfigurationLocked)
            {
                return "<STORE_RESULT>:1\r";
            }
            foreach (var value in _waiting)
            {
                Stored()[value.Key] = value.Value;
            }
            _waiting.Clear();
            return "<STORE_RESULT>:0\r";
        }

        private string ResetToDefaults()
        {
            if (ConfigurationLocked)
            {
                return "<ERROR>:locked\r";
            }
            _waiting.Clear();
            foreach (var parameter in Stored())
            {
                _waiting[parameter.Key] = Default(_spec[parameter.Key]);
            }
            return "<ok>\r";
        }

        // args: the keyword command's fields after its name; allowed decides success, done applies it. A wrong keyword costs a retry.
        private string KeywordCommand(string args, int fields, Func<string[], bool> allowed, Action<string[]> done)
        {
            lock (_configurationSync)
            {
                string[] keywords = fields == 0 ? new string[0] : args.Split(new[] { ':' }, fields);
                if (keywords.Length != fields || KeywordRetriesLeft == 0)
                {
                    return KeywordReply(false);
                }
                if (!allowed(keywords))
                {
                    if (fields > 0 && Keyword.Length > 0 && keywords[0] != Keyword)
                    {
                        KeywordRetriesLeft--;
                    }
                    return KeywordReply(false);
                }
                done(keywords);
                _keywordEnteredOn = ConnectionCount;
                KeywordRetriesLeft = KeywordRetries;
                return KeywordReply(true);
            }
        }

        private string UnlockKeyword(string code)
        {
            bool unlocked = code == UnlockCode;
            if (unlocked)
            {
                KeywordRetriesLeft = KeywordRetries;
            }
            return KeywordReply(unlocked);
        }

        private string KeywordReply(bool success)
        {
            bool secured = Keyword.Length > 0;
            return string.Format(CultureInfo.InvariantCulture, "<KEYWORD>:{0},{1},{2},{3},{4}\r",
                success ? 1 : 0, secured ? 1 : 0, !ConfigurationLocked ? 1 : 0, KeywordRetriesLeft == 0 ? 1 : 0, KeywordRetriesLeft);
        }

        // The stored table, seeded from the spec the first time.
        private Dictionary<int, string> Stored()
        {
            if (_stored == null)
            {
                string path = SpecFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurations", $"{HwVersion}_{FirmwareVersion}_{SpecId}.xml");
                _spec = File.Exists(path) ? SpecParameters(XDocument.Load(path).Root) : new Dictionary<int, XElement>();
                _stored = _spec.ToDictionary(x => x.Key, x => Default(x.Value));
            }
            return _stored;
        }

        // Parameter id -> its element in the spec, the ids computed as the configurator computes them (UI.Core.Config,
        // GeofencingViewModel): explicit ParameterId; I/O items from IoId and SmsEventId; data acquisition StartId + block * Offset
        // + field; geozones StartId + zone * Offset + field, their SMS number and text at 7025/8025 + zone (+ 41 from the sixth zone).
        private static Dictionary<int, XElement> SpecParameters(XElement root)
        {
            var parameters = new Dictionary<int, XElement>();
            foreach (var element in root.Descendants().Where(x => x.Attribute("ParameterId") != null && x.Name != "Keyword"))
            {
                parameters[(int)element.Attribute("ParameterId")] = element;
            }
            foreach (var item in root.Elements("IO").Elements("IOItem"))
            {
                foreach (var field in item.Elements())
                {
                    int index = Array.IndexOf(IoFields, field.Name.LocalName);
                    int smsEventId = (int?)item.Attribute("SmsEventId") ?? 0;
                    int? id = index >= 0 ? (int)item.Attribute("IoId") + index : field.Name == "Phone" ? smsEventId - 1000 : field.Name == "Text" ? smsEventId : (int?)null;
                    if (id.HasValue)
                    {
                        parameters[id.Value] = field;
                    }
                }
            }
            foreach (var acquisition in root.Elements("DataAcquisition"))
            {
                foreach (var field in acquisition.Elements())
                {
                    var name = DataAcquisitionName.Match(field.Name.LocalName);
                    if (field.Name == "MinSpeedSource")
                    {
                        parameters[10999] = field;
                    }
                    else if (name.Success)
                    {
                        int block = 2 * Array.IndexOf(new[] { "Home", "Roaming", "Unknown" }, name.Groups[1].Value) + (name.Groups[3].Value == "Moving" ? 1 : 0);
                        parameters[(int)acquisition.Attribute("StartId") + block * (int)acquisition.Attribute("Offset") + Array.IndexOf(DataAcquisitionFields, name.Groups[2].Value)] = field;
                    }
                }
            }
            foreach (var zones in root.Elements("Geofencing").Elements("GeozoneCollection"))
            {
                for (int zone = 0; zone < (int)zones.Attribute("Count"); zone++)
                {
                    foreach (var field in zones.Elements())
                    {
                        int index = Array.IndexOf(GeozoneFields, field.Name.LocalName);
                        int sms = zone < 5 ? zone : zone + 41;
                        int? id = index >= 0 ? (int)zones.Attribute("StartId") + zone * (int)zones.Attribute("Offset") + index
                            : field.Name == "SendSmsTo" ? 7025 + sms : field.Name == "SmsText" ? 8025 + sms : (int?)null;
                        if (id.HasValue)
                        {
                            parameters[id.Value] = field;
                        }
                    }
                }
            }
            return parameters;
        }

        private static string Default(XElement parameter)
        {
            return (string)parameter.Attribute("Default") ?? (Range(parameter).HasValue ? "0" : string.Empty);
        }

        // Numbers: of the type, whole for integer types, within Min/Max (else the type's range); text: up to TextMaxLength (160).
        private static bool Accepts(XElement parameter, string value)
        {
            var range = Range(parameter);
            if (!range.HasValue)
            {
                return value.Length <= ((int?)parameter.Attribute("TextMaxLength") ?? 160);
            }
            string type = ((string)parameter.Attribute("ParameterType")).ToLowerInvariant();
            bool whole = type != "float" && type != "double";
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                   && (!whole || number == Math.Floor(number))
                   && number >= ((double?)parameter.Attribute("Min") ?? range.Value.Min)
                   && number <= ((double?)parameter.Attribute("Max") ?? range.Value.Max);
        }

        private static (double Min, double Max)? Range(XElement parameter)
        {
            switch (((string)parameter.Attribute("ParameterType") ?? string.Empty).ToLowerInvariant())
            {
                case "byte": return (byte.MinValue, byte.MaxValue);
                case "int16": return (short.MinValue, short.MaxValue);
                case "uint16": return (ushort.MinValue, ushort.MaxValue);
                case "int32": return (int.MinValue, int.MaxValue);
                case "uint32": return (uint.MinValue, uint.MaxValue);
                case "int64": return (long.MinValue, long.MaxValue);
                case "uint64": return (ulong.MinValue, ulong.MaxValue);
                case "float": return (float.MinValue, float.MaxValue);
                case "double": return (double.MinValue, double.MaxValue);
                default: return null;
            }
        }
    }
}
