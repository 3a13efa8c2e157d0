/*
 * Turns device response values into display rows for up to six sockets. A dictionary seeded with
 * valueless placeholder statuses, keyed by response key, is overwritten in place by Map with
 * copies holding the matching response values; each socket's entries are then handed to a
 * per-socket mapper, and sockets 0 and 1 also read a usage value that selects the with-usage row
 * type. Open sockets become rows with parsed IP, network type and port, while unreported or closed
 * ones are dropped, except that a closed socket 0 still yields a Closed row. Because the
 * dictionary lives as long as the instance, values from an earlier Map call remain for keys
 * missing from later responses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using FMB.Configurator.DeviceInternalStatuses.Sockets.Model;
using SerialPortWrapper.Response;

namespace FMB.Configurator.DeviceInternalStatuses.Sockets
{
    public class MapSocketModel
    {
        /// <summary>
        /// Sockets 0 and 1 each have status, type, IP, port and a usage entry (548, 549); sockets 2
        /// to 5 have only the first four, at consecutive keys 525 to 540.
        /// </summary>
        private readonly Dictionary<ushort, InternalStatus> _socketStatuses;

        public MapSocketModel()
        {
            // Every entry starts Collapsed with a null Value, which the mappers treat as "not
            // reported"; names and groups are carried over when Map replaces an entry.
            _socketStatuses = new Dictionary<ushort, InternalStatus>()
            {
                {517, new InternalStatus("status.sock_0_status", InternalStatusGroup.Sockets)},
                {518, new InternalStatus("status.sock_0_type", InternalStatusGroup.Sockets)},
                {519, new InternalStatus("status.sock_0_IP", InternalStatusGroup.Sockets)},
                {520, new InternalStatus("status.sock_0_port", InternalStatusGroup.Sockets)},
                {548, new InternalStatus("status.sock_0_usage type", InternalStatusGroup.Sockets)},
                {521, new InternalStatus("status.sock_1_status", InternalStatusGroup.Sockets)},
                {522, new InternalStatus("status.sock_1_type", InternalStatusGroup.Sockets)},
                {523, new InternalStatus("status.sock_1_IP", InternalStatusGroup.Sockets)},
                {524, new InternalStatus("status.sock_1_port", InternalStatusGroup.Sockets)},
                {549, new InternalStatus("status.sock_1_usage type", InternalStatusGroup.Sockets)},
                {525, new InternalStatus("status.sock_2_status", InternalStatusGroup.Sockets)},
                {526, new InternalStatus("status.sock_2_type", InternalStatusGroup.Sockets)},
                {527, new InternalStatus("status.sock_2_IP", InternalStatusGroup.Sockets)},
                {528, new InternalStatus("status.sock_2_port", InternalStatusGroup.Sockets)},
                {529, new InternalStatus("status.sock_3_status", InternalStatusGroup.Sockets)},
                {530, new InternalStatus("status.sock_3_type", InternalStatusGroup.Sockets)},
                {531, new InternalStatus("status.sock_3_IP", InternalStatusGroup.Sockets)},
                {532, new InternalStatus("status.sock_3_port", InternalStatusGroup.Sockets)},
                {533, new InternalStatus("status.sock_4_status", InternalStatusGroup.Sockets)},
                {534, new InternalStatus("status.sock_4_type", InternalStatusGroup.Sockets)},
                {535, new InternalStatus("status.sock_4_IP", InternalStatusGroup.Sockets)},
                {536, new InternalStatus("status.sock_4_port", InternalStatusGroup.Sockets)},
                {537, new InternalStatus("status.sock_5_status", InternalStatusGroup.Sockets)},
                {538, new InternalStatus("status.sock_5_type", InternalStatusGroup.Sockets)},
                {539, new InternalStatus("status.sock_5_IP", InternalStatusGroup.Sockets)},
                {540, new InternalStatus("status.sock_5_port", InternalStatusGroup.Sockets)}
            };
        }

        /// <summary>
        /// Each call mutates the shared dictionary before reading it, so the indexers below never
        /// miss a key: seeded keys are only ever replaced, never removed.
        /// </summary>
        public ObservableCollection<SocketsModelBase> Map(List<ResponseValue> responses)
        {
            // Inner join on key: only responses whose Key, cast to ushort, matches a seeded key
            // produce a replacement, and unmatched responses are ignored. If two responses share a
            // key, the later one wins. ToList materialises the join before the dictionary is
            // written, since changing a Dictionary while it is still being enumerated throws
            // InvalidOperationException.
            _socketStatuses.Join(responses, x => x.Key, y => (ushort) y.Key, (x, y) => new
            {
                x.Key,
                Status = new InternalStatus(x.Value.Name, y.Value, x.Value.Group)
            }).ToList().ForEach(x => _socketStatuses[x.Key] = x.Status);

            var socketsModels = new ObservableCollection<SocketsModelBase>();

            // Sockets 0 and 1 go through dedicated mappers that also parse their usage entry;
            // sockets 2 to 5 go straight to the socket-number overload.
            SocketsModelBase modelBase0 = MapSocket0(
                _socketStatuses[517],
                _socketStatuses[518],
                _socketStatuses[519],
                _socketStatuses[520],
                _socketStatuses[548]);

            SocketsModelBase modelBase1 = MapSocket1(
                _socketStatuses[521],
                _socketStatuses[522],
                _socketStatuses[523],
                _socketStatuses[524],
                _socketStatuses[549]);

            SocketsModelBase modelBase2 = MapSocket(
                _socketStatuses[525],
                _socketStatuses[526],
                _socketStatuses[527],
                _socketStatuses[528],
                SocketNumber.Two);

            SocketsModelBase modelBase3 = MapSocket(
                _socketStatuses[529],
                _socketStatuses[530],
                _socketStatuses[531],
                _socketStatuses[532],
                SocketNumber.Three);

            SocketsModelBase modelBase4 = MapSocket(
                _socketStatuses[533],
                _socketStatuses[534],
                _socketStatuses[535],
                _socketStatuses[536],
                SocketNumber.Four);

            SocketsModelBase modelBase5 = MapSocket(
                _socketStatuses[537],
                _socketStatuses[538],
                _socketStatuses[539],
                _socketStatuses[540],
                SocketNumber.Five);

            // Null results are skipped, so the collection keeps socket order but may hold fewer
            // than six rows, or none at all.
            if (modelBase0 != null)
                socketsModels.Add(modelBase0);
            if (modelBase1 != null)
                socketsModels.Add(modelBase1);
            if (modelBase2 != null)
                socketsModels.Add(modelBase2);
            if (modelBase3 != null)
                socketsModels.Add(modelBase3);
            if (modelBase4 != null)
                socketsModels.Add(modelBase4);
            if (modelBase5 != null)
                socketsModels.Add(modelBase5);

            return socketsModels;
        }

        /// <summary>
        /// Returns null for a missing or Closed status; otherwise it returns an Open row without
        /// usage whose IP, type and port are each null when they don't parse.
        /// </summary>
        private SocketsModelBase MapSocket(InternalStatus status, InternalStatus type, InternalStatus ip,
            InternalStatus port, SocketNumber number)
        {
            if (status.Value == null || IsStatusClosed(status))
                return null;

            string parsedIp = ParseIp(ip);
            NetworkType? parsedNetwork = ParseNetworkType(type);
            string parsedPort = ParsePort(port);

            return new SocketsModelWithoutUsage(parsedIp,
                parsedNetwork,
                parsedPort,
                Status.Open,
                number);
        }

        /// <summary>
        /// Same checks as the number overload, but builds a with-usage row; callers pass a
        /// Sock0Usage or Sock1Usage value, and that type later picks the row's label.
        /// </summary>
        private SocketsModelBase MapSocket(InternalStatus status, InternalStatus type, InternalStatus ip,
            InternalStatus port,
            Enum usage)
        {
            if (status.Value == null || IsStatusClosed(status))
                return null;

            string parsedIp = ParseIp(ip);
            NetworkType? parsedNetwork = ParseNetworkType(type);
            string parsedPort = ParsePort(port);

            return new SocketsModelWithUsage(parsedIp,
                parsedNetwork,
                parsedPort,
                Status.Open,
                usage);
        }

        /// <summary>
        /// Null-safe on both the entry and its value; the value's text is returned unchanged, e.g.
        /// 8080 gives "8080".
        /// </summary>
        private static string ParsePort(InternalStatus port)
        {
            return port?.Value?.ToString();
        }

        /// <summary>
        /// Enum.TryParse accepts a member name or a numeric string, and a numeric string parses
        /// even when no NetworkType member has that number.
        /// </summary>
        private static NetworkType? ParseNetworkType(InternalStatus type)
        {
            NetworkType parsed;
            if (type.Value == null || !Enum.TryParse(type.Value.ToString(), out parsed))
                return null;

            return parsed;
        }

        public string ParseIp(InternalStatus ip)
        {
            uint parsed;
            if (ip.Value != null && uint.TryParse(ip.Value.ToString(), out parsed))
            {
                var result = new IPAddress(parsed);
                return result.ToString();
            }
            return null;
        }

        /// <summary>
        /// Usage is parsed before the status checks, yet a missing or closed status still returns
        /// null; when the usage doesn't parse, the row falls back to a plain socket-1 row.
        /// </summary>
        private SocketsModelBase MapSocket1(InternalStatus status, InternalStatus type, InternalStatus ip,
            InternalStatus port, InternalStatus usage)
        {
            Sock1Usage? parsedUsage = null;

            Sock1Usage usageParsed;
            if (usage.Value != null && Enum.TryParse(usage.Value.ToString(), out usageParsed))
                parsedUsage = usageParsed;

            if (status.Value == null) { return null; }
            if (IsStatusClosed(status)) { return null; }
            if (parsedUsage == null) { return MapSocket(status, type, ip, port, SocketNumber.One); }
            return MapSocket(status, type, ip, port, parsedUsage);
        }

        /// <summary>
        /// Unlike socket 1, a closed socket 0 still yields a row with Status Closed and no address
        /// data, carrying the usage when it parses; only a missing status returns null.
        /// </summary>
        private SocketsModelBase MapSocket0(InternalStatus status, InternalStatus type, InternalStatus ip,
        InternalStatus port, InternalStatus usage)
        {
            Sock0Usage? parsedUsage = null;

            Sock0Usage usageParsed;
            if (usage.Value != null && Enum.TryParse(usage.Value.ToString(), out usageParsed))
                parsedUsage = usageParsed;

            if (status.Value == null)
                return null;

            if (!IsStatusClosed(status))
            {
                if (parsedUsage == null)
                    return MapSocket(status, type, ip, port, SocketNumber.Zero);

                return MapSocket(status, type, ip, port, parsedUsage);
            }

            if (parsedUsage != null)
                return new SocketsModelWithUsage(null, null, null, Status.Closed, parsedUsage);

            return new SocketsModelWithoutUsage(null, null, null, Status.Closed, SocketNumber.Zero);
        }

        /// <summary>
        /// Callers check Value for null first, because calling ToString on a null value would
        /// throw. An unparsable value leaves parsed at the enum default, so such a status counts as
        /// closed only if Closed is the zero member.
        /// </summary>
        private static bool IsStatusClosed(InternalStatus status)
        {
            Status parsed;
            Enum.TryParse(status.Value.ToString(), out parsed);

            return parsed == Status.Closed;
        }
    }
}
