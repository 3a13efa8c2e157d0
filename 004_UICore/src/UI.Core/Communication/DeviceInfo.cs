/*
 * Builds a snapshot of a device's identity, SIM state and feature flags from key/value pairs
 * parsed out of a device reply, or records an error message when no reply could be read. The main
 * constructor walks the pairs once. It matches each numeric key against ParameterId values and
 * copies or parses the value into the matching property. Unknown keys, null values and non-numeric
 * keys are skipped. Valid depends only on both SIM status strings being present, and InfoResponse
 * uses it to reject incomplete replies.
 */
using System.Collections.Generic;
using SerialPortWrapper.Response;
using UI.Core.Device;

namespace UI.Core.Communication
{
    public class DeviceInfo
    {
        /// <summary>
        /// True only when both SIM status entries arrived with non-empty text, so an instance built
        /// from an error message or a null list is never valid.
        /// </summary>
        public bool Valid => !string.IsNullOrEmpty(Sim1Status) && !string.IsNullOrEmpty(Sim2Status);
        public string HwVersion { get; private set; }
        public string Imei { get; private set; }
        public string ConfigurationVersion { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string FirmwareRevision { get; private set; }
        public int ActiveSim { get; private set; }
        public string Sim1Status { get; private set; }
        public string Sim2Status { get; private set; }
        public int ActiveSimRetryLeft { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool InfoAvaliable { get; private set; }
        public bool SupportStatuses { get; private set; }
        public bool KeywordSupported { get; private set; }
        public bool Authorized { get; private set; }
        public bool ActiveSimLockEnabled { get; private set; }
        public bool ReadRecordsEnabled { get; private set; }
        public int SpecId { get; private set; }
        public FeatureCollection AvailableFeatures { get; private set; }

        /// <summary>
        /// Firmware version at or above which SupportStatuses is set; Version parsing reads this
        /// text as 1.0.20.
        /// </summary>
        private static readonly System.Version SupportStatusVersion = new System.Version("01.00.20");

        public DeviceInfo(IEnumerable<ResponseValue> responseValues)
        {
            // With a null list the object keeps its defaults: InfoAvaliable false,
            // AvailableFeatures null and SpecId 0.
            if (responseValues == null)
            {
                return;
            }
            AvailableFeatures = new FeatureCollection();
            InfoAvaliable = true;
            // SpecId stays 1 unless the list holds a parsable SpecificationId entry.
            SpecId = 1;

            foreach (var responseValue in responseValues)
            {
                // The key goes through its text form, so a numeric key and its string form such as
                // "3" map to the same case.
                if (responseValue.Value == null || !int.TryParse(responseValue.Key.ToString(), out int key))
                {
                    continue;
                }
                switch (key)
                {
                    case (int)ParameterId.FirmwareVersion:
                        FirmwareVersion = responseValue.Value.ToString();
                        // SupportStatuses is set only here, so it stays false when no firmware
                        // version arrives or the text does not parse as a version.
                        SupportStatuses = SupportStatusesAndKeyWord(FirmwareVersion);
                        break;
                    case (int)ParameterId.ConfigurationInfo:
                        ConfigurationVersion = responseValue.Value.ToString();
                        break;
                    case (int)ParameterId.HwVersion:
                        HwVersion = responseValue.Value.ToString();
                        break;
                    case (int)ParameterId.DeviceImei:
                        Imei = responseValue.Value.ToString();
                        break;
                    case (int)ParameterId.ActiveSim:
                        // A value that does not parse leaves the property at its previous value, 0
                        // by default, instead of failing.
                        if (int.TryParse(responseValue.Value.ToString(), out int value))
                        {
                            ActiveSim = value;
                        }
                        break;
                    case (int)ParameterId.Sim1State:
                        Sim1Status = responseValue.Value.ToString();
                        break;
                    case (int)ParameterId.Sim2State:
                        Sim2Status = responseValue.Value.ToString();
                        break;
                    case (int)ParameterId.SimPinRetryCount:
                        if (int.TryParse(responseValue.Value.ToString(), out var retryCount))
                        {
                            ActiveSimRetryLeft = retryCount;
                        }
                        break;
                    case (int)ParameterId.SimPinState:
                        if (int.TryParse(responseValue.Value.ToString(), out var state))
                        {
                            // KeywordSupported records that a numeric PIN state was reported at
                            // all; Authorized is true only for state 1, so 0 or 2 gives false.
                            KeywordSupported = true;
                            Authorized = state == 1;
                        }
                        break;
                    case (int)ParameterId.SimPinEnabled:
                        if (int.TryParse(responseValue.Value.ToString(), out var simPinEnabled))
                        {
                            ActiveSimLockEnabled = simPinEnabled == 1;
                        }
                        break;
                    case (int)ParameterId.IoRecordsEnabled:
                        if (int.TryParse(responseValue.Value.ToString(), out var ioRecordsEnabled))
                        {
                            ReadRecordsEnabled = ioRecordsEnabled == 1;
                        }
                        break;
                    case (int)ParameterId.SpecificationId:
                        if (int.TryParse(responseValue.Value.ToString(), out var specId))
                        {
                            SpecId = specId;
                        }
                        break;
                    case (int)ParameterId.Features:
                        // The features entry is a bit mask parsed as ulong; a value that is not a
                        // number or does not fit in 64 bits is ignored.
                        if (ulong.TryParse(responseValue.Value.ToString(), out var features))
                        {
                            AvailableFeatures.Set(features);
                        }
                        break;
                    case (int)ParameterId.FirmwareRevision:
                        FirmwareRevision = responseValue.Value.ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Error path: every other property keeps its default, including a null AvailableFeatures.
        /// </summary>
        public DeviceInfo(string errorMessage)
        {
            InfoAvaliable = false;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Returns false for text that is not a dotted version; for example "1.0.19" gives false,
        /// while "01.00.20" and "1.1" give true.
        /// </summary>
        public bool SupportStatusesAndKeyWord(string version)
        {
            return System.Version.TryParse(version, out var deviceVersion) && deviceVersion >= SupportStatusVersion;
        }
    }
}
