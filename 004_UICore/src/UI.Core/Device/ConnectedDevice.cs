/*
 * Keeps an in-memory record of a device reached through a port, filled from a DeviceInfo read from
 * the device and from a matching ExistingConfigurationVersion, which may be null when no
 * configuration supports it. Create sets every field at once and gives the record a fresh
 * Identity. UpdateDeviceInfo and UpdateConfiguration later overwrite those two groups of fields
 * separately. Port, DeviceName, ConnectionType, Identity, InfoAvaliable and ConfigurationSecured
 * are set only by Create.
 */
using System;
using UI.Core.Communication;
using UI.Core.Config;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Helpers;

namespace UI.Core.Device
{
    public class ConnectedDevice : DeviceBase
    {
        /// <summary>
        /// Port and DeviceName both take portName. A null supportedConfiguration gives Supported
        /// false, empty SupportedVersion and FmType, a null Key and Guid.Empty, the same state
        /// UpdateConfiguration(null) produces. Identity is a new Guid on each call, so two records
        /// for the same port still differ.
        /// </summary>
        public static ConnectedDevice Create(string portName, ConnectionType connectionType, DeviceInfo deviceInfo, ExistingConfigurationVersion supportedConfiguration) => new ConnectedDevice()
        {
            Port = portName,
            DeviceName = portName,
            HwVersion = deviceInfo.HwVersion,
            FirmwareVersion = deviceInfo.FirmwareVersion,
            FirmwareRevision = deviceInfo.FirmwareRevision,
            ConfigurationVersion = deviceInfo.ConfigurationVersion,
            Imei = deviceInfo.Imei,
            ActiveSim = deviceInfo.ActiveSim,
            Sim1Status = (SimStatus)deviceInfo.Sim1Status,
            Sim2Status = (SimStatus)deviceInfo.Sim2Status,
            ActiveSimRetryLeft = deviceInfo.ActiveSimRetryLeft,
            InfoAvaliable = deviceInfo.InfoAvaliable,
            SupportStatuses = deviceInfo.SupportStatuses,
            Supported = supportedConfiguration != null,
            SupportedVersion = supportedConfiguration != null ? supportedConfiguration.SoftwareVersion : string.Empty,
            FmType = supportedConfiguration != null ? supportedConfiguration.FmType : string.Empty,
            ConfigurationSecured = deviceInfo.Authorized,
            ConnectionType = connectionType,

            KeywordSupported = deviceInfo.KeywordSupported,
            ActiveSimLockEnabled = deviceInfo.ActiveSimLockEnabled,
            ReadRecordsEnabled = deviceInfo.ReadRecordsEnabled,
            AvailableFeatures = deviceInfo.AvailableFeatures,
            Authorized = deviceInfo.Authorized,
            Key = supportedConfiguration != null ? supportedConfiguration.Key : null,
            ConfigurationIdentity = supportedConfiguration != null ? supportedConfiguration.Identity : Guid.Empty,
            Identity = Guid.NewGuid(),
        };

        public Result UpdateDeviceInfo(DeviceInfo newDeviceInfo)
        {
            // Failing here returns before any assignment, so the record keeps every value from its
            // last successful update.
            if (!newDeviceInfo.InfoAvaliable)
                return Result.Fail("No info");

            HwVersion = newDeviceInfo.HwVersion;
            Imei = newDeviceInfo.Imei;
            ConfigurationVersion = newDeviceInfo.ConfigurationVersion;
            FirmwareVersion = newDeviceInfo.FirmwareVersion;
            FirmwareRevision = newDeviceInfo.FirmwareRevision;
            ActiveSim = newDeviceInfo.ActiveSim;
            // The raw status values are cast to SimStatus as in Create, so both paths store the
            // same representation.
            Sim1Status = (SimStatus)newDeviceInfo.Sim1Status;
            Sim2Status = (SimStatus)newDeviceInfo.Sim2Status;
            ActiveSimRetryLeft = newDeviceInfo.ActiveSimRetryLeft;
            SupportStatuses = newDeviceInfo.SupportStatuses;
            KeywordSupported = newDeviceInfo.KeywordSupported;
            // ConfigurationSecured, which Create copies from this same flag, is not touched here.
            Authorized = newDeviceInfo.Authorized;
            ActiveSimLockEnabled = newDeviceInfo.ActiveSimLockEnabled;
            ReadRecordsEnabled = newDeviceInfo.ReadRecordsEnabled;
            AvailableFeatures = newDeviceInfo.AvailableFeatures;

            return Result.Ok();
        }

        /// <summary>
        /// Always returns Ok. A null argument resets the configuration fields to the values Create
        /// uses when no configuration is supported.
        /// </summary>
        public Result UpdateConfiguration(ExistingConfigurationVersion supportedConfiguration)
        {
            if (supportedConfiguration != null)
            {
                Supported = true;
                SupportedVersion = supportedConfiguration.SoftwareVersion;
                FmType = supportedConfiguration.FmType;
                ConfigurationIdentity = supportedConfiguration.Identity;
                Key = supportedConfiguration.Key;
            }
            else
            {
                Supported = false;
                SupportedVersion = string.Empty;
                FmType = string.Empty;
                ConfigurationIdentity = Guid.Empty;
                Key = null;
            }

            return Result.Ok();
        }
    }
}
