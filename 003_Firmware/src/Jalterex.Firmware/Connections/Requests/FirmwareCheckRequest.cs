/*
 * Builds the firmware update query for the device from the device id, version and spec id held in
 * a FrameContainer. The container is captured at construction and read again each time Request is
 * evaluated, so later changes to it appear in the next string. Missing values fall back to
 * defaults before formatting.
 */
using System.Text;
using Jalterex.Firmware.Connections.Interfaces;
using Jalterex.Firmware.Conventions;

namespace Jalterex.Firmware.Connections.Requests
{
    internal class FirmwareCheckRequest : IRequestPacket
    {
        private readonly FrameContainer _container;

        public FirmwareCheckRequest(FrameContainer container)
        {
            _container = container;
        }

        public string Request
        {
            get
            {
                var query = FormatQuery(_container);
                // The end token is appended here, so FormatQuery returns the bare query text.
                return string.Format(Globalization.FormatProvider, "{0}{1}", query, Constants.RequestPacketEndToken);
            }
        }

        private static string FormatQuery(FrameContainer container)
        {
            var version = container.Version ?? new System.Version();
            var deviceId = container.DeviceId ?? -1;
            var spec = container.SpecId ?? 0;

            // Worked example: DeviceId 5, Version 1.2.3 and SpecId 7 give
            // ":cfg_updquery:5,01.02.03,7". With all three null the result is
            // ":cfg_updquery:-1,00.00.00": new Version() has Build -1, which the clamp turns into
            // 0, and a zero spec is left out.
            var builder = new StringBuilder()
                .Append(":cfg_updquery:")
                .AppendFormat("{0},", deviceId)
                .AppendFormat("{0:00}", (version.Major > 0 ? version.Major : 0))
                .Append(".")
                .AppendFormat("{0:00}", (version.Minor > 0 ? version.Minor : 0))
                .Append(".")
                .AppendFormat("{0:00}", (version.Build > 0 ? version.Build : 0));
            if (spec != 0)
            {
                builder = builder.AppendFormat(",{0}", spec);
            }
            return builder.ToString();
        }
    }
}
