/*
 * Holds the state of one device, filled either from a connected device or from a saved
 * configuration. Changes are reported through the base class's SetProperty and OnPropertyChanged.
 * The online path copies a ConnectedDevice's fields, and the offline path sets fixed defaults with
 * every feature enabled. Both paths reset the protocol version to 0.0 and the status features to
 * None before marking the device initialized. UpdateStatusProtocol later reads the protocol
 * version and feature flags from a status list and passes them on to the command executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core.Config;
using UI.Core.Conventions;

namespace UI.Core.Device
{
    public class CurrentDevice : DeviceBase
    {
        /// <summary>
        /// Status ids that UpdateStatusProtocol looks up for the protocol version and the feature
        /// flags.
        /// </summary>
        private const ushort ProtocolVersionKey = 0x30D;
        private const ushort StatusFeaturesKey = 0x310;
        private bool _initialized;
        public bool Initialized
        {
            get { return _initialized; }
            set { SetProperty(ref _initialized, value, "Initialized"); }
        }

        private Version _protocolVersion;
        public Version ProtocolVersion
        {
            get { return _protocolVersion; }
            set { SetProperty(ref _protocolVersion, value, "ProtocolVersion"); }
        }

        private StatusProtocolFeatures _statusProtocolFeatures;
        public StatusProtocolFeatures StatusProtocolFeatures
        {
            get { return _statusProtocolFeatures; }
            set { SetProperty(ref _statusProtocolFeatures, value, "StatusProtocolFeatures"); }
        }

        public void SetConfigurationTypeOnline()
        {
            // When the type already matches, the change notification is still raised by hand, so
            // subscribers hear about every call.
            if (ConfigurationType == ConfigurationType.Online)
            {
                OnPropertyChanged("ConfigurationType");
                return;
            }
            ConfigurationType = ConfigurationType.Online;
        }

        public void SetConfigurationTypeOffline()
        {
            if (ConfigurationType == ConfigurationType.Offline)
            {
                OnPropertyChanged("ConfigurationType");
                return;
            }
            ConfigurationType = ConfigurationType.Offline;
        }

        public void SetConfigurationTypeNotSet()
        {
            // Going to NotSet also marks the device disconnected, while the online and offline
            // setters leave Connected alone.
            Connected = false;
            if (ConfigurationType == ConfigurationType.NotSet)
            {
                OnPropertyChanged("ConfigurationType");
                return;
            }
            ConfigurationType = ConfigurationType.NotSet;
        }

        public void InitializeOnline(ConnectedDevice device)
        {
            Identity = device.Identity;
            DeviceName = device.DeviceName;
            Port = device.Port;
            HwVersion = device.HwVersion;
            FmType = device.FmType;
            Imei = device.Imei;
            ConfigurationVersion = device.ConfigurationVersion;
            FirmwareVersion = device.FirmwareVersion;
            FirmwareRevision = device.FirmwareRevision;
            ActiveSim = device.ActiveSim;
            Sim1Status = device.Sim1Status;
            Sim2Status = device.Sim2Status;
            ActiveSimRetryLeft = device.ActiveSimRetryLeft;
            Supported = device.Supported;
            InfoAvaliable = device.InfoAvaliable;
            SupportedVersion = device.SupportedVersion;
            ConnectionType = device.ConnectionType;
            SupportStatuses = device.SupportStatuses;
            ConfigurationSecured = device.ConfigurationSecured;
            KeywordSupported = device.KeywordSupported;
            Keyword = device.Keyword;
            ActiveSimLockEnabled = device.ActiveSimLockEnabled;
            ReadRecordsEnabled = device.ReadRecordsEnabled;
            AvailableFeatures = device.AvailableFeatures;
            Authorized = device.Authorized;
            Key = device.Key;
            ConfigurationIdentity = device.ConfigurationIdentity;
            // Protocol data is reset rather than copied from the device, and UpdateStatusProtocol
            // fills it in from a status list.
            ProtocolVersion = new Version(0, 0);
            StatusProtocolFeatures = StatusProtocolFeatures.None;
            Connected = true;

            // Initialized is set last, so a listener reacting to it finds every other field
            // already assigned.
            Initialized = true;
        }

        public void InitializeOffline(ExistingConfigurationVersion configuration)
        {
            Identity = configuration.Identity;
            DeviceName = string.Empty;
            Port = string.Empty;
            HwVersion = configuration.HardwareVersion;
            FmType = configuration.FmType;
            Imei = string.Empty;
            ConfigurationVersion = configuration.SoftwareVersion;
            FirmwareVersion = string.Empty;
            FirmwareRevision = string.Empty;
            // With no live SIM data, SIM 1 is taken as active and both SIM statuses are null.
            ActiveSim = 1;
            Sim1Status = null;
            Sim2Status = null;
            ActiveSimRetryLeft = 0;
            Supported = true;
            InfoAvaliable = true;
            SupportedVersion = configuration.SoftwareVersion;
            SupportStatuses = false;
            ConfigurationSecured = false;
            KeywordSupported = false;
            Keyword = string.Empty;
            ActiveSimLockEnabled = false;
            ReadRecordsEnabled = false;
            // A fresh collection with every feature enabled replaces any earlier one, so no
            // feature is turned off offline.
            AvailableFeatures = new FeatureCollection();
            AvailableFeatures.EnableAll();
            Authorized = false;
            Key = configuration.Key;
            ConfigurationIdentity = configuration.Identity;
            ProtocolVersion = new Version(0, 0);
            StatusProtocolFeatures = StatusProtocolFeatures.None;
            // Connected false together with Initialized true marks a device prepared without a
            // connection.
            Connected = false;
            Initialized = true;
        }

        public void UpdateProtocolVersion(ushort value)
        {
            try
            {
                // Splits the 16-bit value into two bytes that become major and minor, and which
                // byte becomes major depends on the order EndianBitConverter.GetBytes returns.
                var bytes = EndianBitConverter.GetBytes(value);
                ProtocolVersion = new Version(bytes[0], bytes[1]);
            }
            catch
            {
                // Any exception leaves the version at 0.0 instead of propagating.
                ProtocolVersion = new Version(0, 0);
            }
        }

        /// <summary>
        /// The status protocol's version and features that the internal statuses hold, for the pages that depend on them and for the commands the link builds.
        /// </summary>
        public void UpdateStatusProtocol(List<ResponseValue> statuses, IInternalStatus commandExecutor)
        {
            // A missing status leaves the current version and the executor untouched.
            // Convert.ToUInt16 throws for a value that is out of range or not numeric, and nothing
            // here catches it.
            ResponseValue version = statuses.FirstOrDefault(value => value.Id == ProtocolVersionKey);
            if (version != null)
            {
                UpdateProtocolVersion(Convert.ToUInt16(version.Value));
                commandExecutor.UpdateProtocolVersion(ProtocolVersion);
            }
            ResponseValue features = statuses.FirstOrDefault(value => value.Id == StatusFeaturesKey);
            if (features != null)
            {
                // The 64-bit value is cast straight to the flags enum, so bits without a named
                // member are kept as they are.
                StatusProtocolFeatures = (StatusProtocolFeatures)Convert.ToUInt64(features.Value);
                commandExecutor.UpdateStatusProtocolFeatures(StatusProtocolFeatures);
            }
        }
    }
}
