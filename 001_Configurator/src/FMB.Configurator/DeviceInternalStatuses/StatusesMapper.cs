/*
 * Turns raw device status entries, keyed by numeric id, into a grouped, translated Statuses
 * object. ConvertStatusValues runs each entry through the single-value converter registered for
 * its id, then adds one combined status for each multi-value converter. GetStatuses sorts those
 * results into dictionaries by group and wraps the GNSS and GSM sections into named sub-groups. It
 * then adds socket, IO and OBD/LVCAN entries taken directly from the collections given to the
 * constructor. Any exception is logged and returned as a failed Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using FMB.Configurator.Converters.DeviceStatusConverters;
using FMB.Configurator.Converters.DeviceStatusConverters.MultiValue;
using FMB.Configurator.DeviceInternalStatuses.Sockets.Model;
using log4net;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class StatusesMapper
    {
        #region Fields
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Ids with a single-value converter. The lookup takes the first pair that lists an id. The
        /// converter receives the whole InternalStatus, and its output is kept only if it is an
        /// InternalStatus.
        /// </summary>
        private static readonly List<ValueConverterKeysPair> ValueConverters = new List<ValueConverterKeysPair>
        {
            new ValueConverterKeysPair(new RtcTimeConverter(), 771),
            new ValueConverterKeysPair(new TimeConverter(), 772, 258),
            new ValueConverterKeysPair(new ModuleStatusConverter(), 257),
            new ValueConverterKeysPair(new FixStatusConverter(), 256),
            new ValueConverterKeysPair(new ModemStatusConverter(), 512),
            new ValueConverterKeysPair(new SimStateConverter(), 513),
            new ValueConverterKeysPair(new GprsStatusConverter(), 516),
            new ValueConverterKeysPair(new SignalLevelConverter(), 515),
            new ValueConverterKeysPair(new RtcTimeConverter(), 542, 543),
            new ValueConverterKeysPair(new StorageConverter(), 544, 545),
            new ValueConverterKeysPair(new LatitudeConverter(), 265),
            new ValueConverterKeysPair(new LongitudeConverter(), 266),
            new ValueConverterKeysPair(new LvCanSwVersionConverter(), 553)
        };

        /// <summary>
        /// Each pair reads its ids in the order listed and gives the converter one raw value per
        /// id. Ids 771, 772, 544 and 545 also appear in the single-value list, so they are
        /// converted on their own and also combined here.
        /// </summary>
        private static readonly List<MultiValueConverterKeysPair> MultiValueConverters = new List<MultiValueConverterKeysPair>
        {
            new MultiValueConverterKeysPair(new StartTimeConverter(), 771, 772),
            new MultiValueConverterKeysPair(new SdStorageConverter(), 777, 778, 779),
            new MultiValueConverterKeysPair(new BatteryChargeStatusConverter(), 775, 776),
            new MultiValueConverterKeysPair(new TotalGpsConverter(), 260),
            new MultiValueConverterKeysPair(new TotalTrafficConverter(), 544, 545),
            new MultiValueConverterKeysPair(new TotalUIntConverter(), 547, 546)
        };

        /// <summary>
        /// Ids whose raw entry is kept even though a multi-value converter also consumes it. For
        /// example, 546 and 547 appear unchanged and also feed the combined total.
        /// </summary>
        private static readonly List<ushort> DuplicateValues = new List<ushort>
        {
            544, 545, 546, 547
        };

        private readonly IEnumerable<KeyValuePair<ushort, InternalStatus>> _internalStatuses;
        private readonly IEnumerable<InternalStatus> _ioItemStatuses;
        private readonly IEnumerable<InternalStatus> _obdLvcanStatuses;
        private readonly ICollection<SocketsModelBase> _sockets;
        #endregion

        public StatusesMapper(
            IEnumerable<KeyValuePair<ushort, InternalStatus>> internalStatuses,
            IEnumerable<InternalStatus> ioItemStatuses,
            IEnumerable<InternalStatus> obdLvcanStatuses,
            ICollection<SocketsModelBase> sockets)
        {
            _internalStatuses = internalStatuses;
            _ioItemStatuses = ioItemStatuses;
            _obdLvcanStatuses = obdLvcanStatuses;
            _sockets = sockets;
        }

        public Result<Statuses> GetStatuses()
        {
            try
            {
                // ConvertStatusValues is lazy, so the converters actually run during the foreach
                // below. That keeps their exceptions inside this try.
                var statuses = ConvertStatusValues();
                var externalStatuses = new Statuses
                {
                    DeviceInfo = new Dictionary<string, object>(),
                    GnssInfo = new List<Dictionary<string, Dictionary<string, object>>>(),
                    GsmInfo = new List<Dictionary<string, Dictionary<string, object>>>(),
                    IoInfo = new Dictionary<string, object>(),
                    ExternalIoInfo = new Dictionary<string, object>()
                };

                var gnssStatus = new Dictionary<string, object>();
                var gnssSatellites = new Dictionary<string, object>();
                var gnssLocation = new Dictionary<string, object>();
                var gsmStatus = new Dictionary<string, object>();
                var gsmTraffic = new Dictionary<string, object>();
                var gsmRecords = new Dictionary<string, object>();
                var gsmSms = new Dictionary<string, object>();

                foreach (var internalStatus in statuses)
                {
                    string translatedName = LanguageDictionary.Current.Translate(internalStatus.Name, null, internalStatus.Name);
                    switch (internalStatus.Group)
                    {
                        case InternalStatusGroup.DeviceInfo:
                            // Add throws on a repeated key, so two statuses in one group with the
                            // same translated name make the whole mapping fail.
                            externalStatuses.DeviceInfo.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.GnssStatus:
                            gnssStatus.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.Satellites:
                            gnssSatellites.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.Location:
                            gnssLocation.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.GsmStatus:
                            gsmStatus.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.GprsTraffic:
                            gsmTraffic.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.Records:
                            gsmRecords.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.SmsCount:
                            gsmSms.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.IoInfo:
                            externalStatuses.IoInfo.Add(translatedName, internalStatus.Value);
                            break;
                        case InternalStatusGroup.ObdLvcanInfo:
                            externalStatuses.ExternalIoInfo.Add(translatedName, internalStatus.Value);
                            break;
                        // Entries in these groups are read but left out of the output. Any other
                        // unlisted group value throws and fails the mapping.
                        case InternalStatusGroup.Internal:
                        case InternalStatusGroup.Maintanence:
                        case InternalStatusGroup.Sockets:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Grouping "GnssInfo"
                externalStatuses.GnssInfo.Add(GenerateGroup("Gnss status", gnssStatus));
                // Each section becomes a one-entry dictionary from its heading to its items, added
                // in a fixed order even when the items are empty.
                externalStatuses.GnssInfo.Add(GenerateGroup("Satellites", gnssSatellites));
                externalStatuses.GnssInfo.Add(GenerateGroup("Location", gnssLocation));
                // Grouping "GsmInfo"
                externalStatuses.GsmInfo.Add(GenerateGroup("GSM status", gsmStatus));
                externalStatuses.GsmInfo.Add(GenerateGroup("GPRS traffic", gsmTraffic));
                externalStatuses.GsmInfo.Add(GenerateGroup("Records", gsmRecords));
                externalStatuses.GsmInfo.Add(GenerateGroup("SMS count", gsmSms));


                // Sockets status
                var sockets = new Dictionary<string, object>();
                foreach (var socket in _sockets)
                {
                    // The "<label> type" entry is added, before the plain-label entry, only when
                    // the type is visible. Two sockets with the same label make Add throw.
                    if (socket.TypeVisibility == Visibility.Visible)
                        sockets.Add(socket.SocketLabel + " type", socket.Type);
                    sockets.Add(socket.SocketLabel, socket.Socket);
                }

                externalStatuses.GsmInfo.Add(GenerateGroup("Sockets", sockets));

                foreach (var ioStatus in _ioItemStatuses)
                {
                    // Per-item entries are added untranslated, with the value as text or null. A
                    // name already added from a converted status in the same group makes Add
                    // throw.
                    externalStatuses.IoInfo.Add(ioStatus.Name, ioStatus.Value?.ToString());
                }

                foreach (var obdLvcanStatus in _obdLvcanStatuses)
                {
                    externalStatuses.ExternalIoInfo.Add(obdLvcanStatus.Name, obdLvcanStatus.Value?.ToString());
                }


                return Result.Ok(externalStatuses);
            }
            catch (Exception e)
            {
                // The full exception text is logged and also becomes the failed Result's message.
                Log.ErrorFormat("Failed to map statuses. Error: {0}", e);
                return Result.Fail<Statuses>(e.ToString());
            }
        }

        /// <summary>
        /// Puts items under a single heading key. The items dictionary is stored by reference, not
        /// copied.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> GenerateGroup(string name, Dictionary<string, object> items)
        {
            return new Dictionary<string, Dictionary<string, object>>
            {
                {name, items}
            };
        }

        private IEnumerable<InternalStatus> ConvertStatusValues()
        {
            // Both id lists are flattened once per call, so each entry is tested against small
            // arrays.
            ushort[] availableKeys = ValueConverters.SelectMany(x => x.Keys).ToArray();
            ushort[] duplicateKeys = MultiValueConverters.SelectMany(x => x.Keys).ToArray();

            foreach (KeyValuePair<ushort, InternalStatus> internalStatusPair in this._internalStatuses)
            {
                // The order of checks decides what happens to each id. A single-value converter
                // comes first, then the keep-raw list; ids used only by multi-value converters are
                // dropped, and all other ids pass through unchanged. For example, 260 is dropped
                // here and comes back only as the combined GPS total.
                if (availableKeys.Contains(internalStatusPair.Key))
                {
                    IValueConverter converter = ValueConverters.First(x => x.Keys.Contains(internalStatusPair.Key)).Converter;
                    object convertedValue = converter.Convert(internalStatusPair.Value, null, null, null);
                    // If the converter returns something other than an InternalStatus, the entry
                    // is dropped. A converted entry gets the source's name and group, so it is
                    // filed where the raw entry would be.
                    if (convertedValue is InternalStatus convertedStatus)
                    {
                        convertedStatus.Name = internalStatusPair.Value.Name;
                        convertedStatus.Group = internalStatusPair.Value.Group;
                        yield return convertedStatus;

                    }
                    continue;
                }
                if (DuplicateValues.Contains(internalStatusPair.Key))
                {
                    yield return internalStatusPair.Value;
                    continue;
                }
                if (duplicateKeys.Contains(internalStatusPair.Key))
                    continue;

                yield return internalStatusPair.Value;
            }

            foreach (var multiValueConverter in MultiValueConverters)
            {
                object[] values = new object[multiValueConverter.Keys.Length];
                for (int i = 0; i < multiValueConverter.Keys.Length; i++)
                {
                    // A missing id gives a default pair whose Value is null, so the converter gets
                    // null in that slot. Values are always the raw entries, never converted ones.
                    var statusPair = _internalStatuses.FirstOrDefault(x => x.Key == multiValueConverter.Keys[i]);
                    values[i] = statusPair.Value;
                }

                object convertedValue = multiValueConverter.Converter.Convert(values, null, null, null);
                if (convertedValue is InternalStatus statusValue)
                {
                    // The combined status takes its group from the raw entry of the first listed
                    // id. Its name stays as the converter set it.
                    statusValue.Group = ((InternalStatus)values[0]).Group;
                    yield return statusValue;
                }
            }
        }
    }
}
