/*
 * Holds the state of one connected device as properties: identity, port, hardware and firmware
 * versions, IMEI, SIM slots and retries, support and security flags, keyword, key and the
 * available feature set. Each setter stores its value through the base Model's SetProperty, and
 * only ConfigurationType adds logic, re-enabling every feature when it becomes NotSet. FwVersion
 * is the one computed member, parsed from FirmwareVersion on each read. The class is abstract, so
 * concrete device types derive from it.
 */
using System;
using Jalterex.WPF.Base;
using UI.Core.Conventions;
using UI.Core.Helpers;
using UI.Core.Services.ExtensionsService;
using SerialPortWrapper;

namespace UI.Core.Device
{
    public abstract class DeviceBase : Model
    {
        private Guid _identity;
        private Guid _configurationIdentity;
        private string _deviceName;
        private string _port;
        private string _hwVersion;
        private string _fmType;
        private string _imei;
        private string _configurationVersion;
        private string _firmwareVersion;
        private string _firmwareRevision;
        private int _activeSim;
        private SimStatus _sim1Status;
        private SimStatus _sim2Status;
        private int _activeSimRetryLeft;
        private bool _supported;
        private bool _infoAvaliable;
        private string _supportedVersion;
        private ConnectionType _connectionType;
        private ConfigurationType _configurationType;
        private bool _connected;
        private bool _supportStatuses;
        private bool _configurationSecured;
        private bool _keywordSupported;
        private string _keyword;
        private bool _activeSimLockEnabled;
        private bool _readRecordsEnabled;
        /// <summary>
        /// _features is the only field given a value by the constructor; the other fields start at
        /// their type defaults (null strings, false, zero) until assigned.
        /// </summary>
        private FeatureCollection _features;
        private bool _authorized;
        private Key _key;
        private bool _areParametersLoaded;

        protected DeviceBase()
        {
            // Every feature starts enabled, so a fresh device reports all features as available
            // until other code changes them.
            _features = new FeatureCollection();
            _features.EnableAll();
        }

        /// <summary>
        /// Identity and ConfigurationIdentity are separate Guids; nothing here links one to the
        /// other.
        /// </summary>
        public Guid Identity
        {
            get
            {
                return _identity;
            }
            set
            {
                SetProperty(ref _identity, value);
            }
        }

        /// <summary>
        /// using this property to identify whitch configuration was loaded
        /// </summary>
        public Guid ConfigurationIdentity
        {
            get
            {
                return _configurationIdentity;
            }
            set
            {
                SetProperty(ref _configurationIdentity, value);
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                SetProperty(ref _deviceName, value);
            }
        }

        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                SetProperty(ref _port, value);
            }
        }

        public string HwVersion
        {
            get
            {
                return _hwVersion;
            }
            set
            {
                SetProperty(ref _hwVersion, value);
            }
        }

        public string FmType
        {
            get
            {
                return _fmType;
            }
            set
            {
                SetProperty(ref _fmType, value);
            }
        }

        public string Imei
        {
            get
            {
                return _imei;
            }
            set
            {
                SetProperty(ref _imei, value);
            }
        }

        public string ConfigurationVersion
        {
            get
            {
                return _configurationVersion;
            }
            set
            {
                SetProperty(ref _configurationVersion, value);
            }
        }

        /// <summary>
        /// Holds the raw firmware text as it was set; FwVersion parses it.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                SetProperty(ref _firmwareVersion, value);
            }
        }

        public string FirmwareRevision
        {
            get
            {
                return _firmwareRevision;
            }
            set
            {
                SetProperty(ref _firmwareRevision, value);
            }
        }

        public Version FwVersion
        {
            get
            {
                Version version;
                // Version.TryParse needs two to four numeric parts: "1.2.3" gives 1.2.3, while "7"
                // or null gives the fallback 0.0, which is no higher than any parsed version.
                return Version.TryParse(FirmwareVersion, out version)
                    ? version : new Version(0, 0);
            }
        }

        /// <summary>
        /// ActiveSim, Sim1Status, Sim2Status and ActiveSimRetryLeft are stored independently; no
        /// setter here keeps ActiveSim consistent with either SIM status.
        /// </summary>
        public int ActiveSim
        {
            get
            {
                return _activeSim;
            }
            set
            {
                SetProperty(ref _activeSim, value);
            }
        }

        public SimStatus Sim1Status
        {
            get
            {
                return _sim1Status;
            }
            set
            {
                SetProperty(ref _sim1Status, value);
            }
        }

        public SimStatus Sim2Status
        {
            get
            {
                return _sim2Status;
            }
            set
            {
                SetProperty(ref _sim2Status, value);
            }
        }

        public int ActiveSimRetryLeft
        {
            get
            {
                return _activeSimRetryLeft;
            }
            set
            {
                SetProperty(ref _activeSimRetryLeft, value);
            }
        }

        public bool Supported
        {
            get
            {
                return _supported;
            }
            set
            {
                SetProperty(ref _supported, value);
            }
        }

        /// <summary>
        /// InfoAvaliable, Supported and SupportedVersion are separate values; setting one never
        /// updates another.
        /// </summary>
        public bool InfoAvaliable
        {
            get
            {
                return _infoAvaliable;
            }
            set
            {
                SetProperty(ref _infoAvaliable, value);
            }
        }

        public string SupportedVersion
        {
            get
            {
                return _supportedVersion;
            }
            set
            {
                SetProperty(ref _supportedVersion, value);
            }
        }

        public ConnectionType ConnectionType
        {
            get
            {
                return _connectionType;
            }
            set
            {
                SetProperty(ref _connectionType, value);
            }
        }

        public ConfigurationType ConfigurationType
        {
            get
            {
                return _configurationType;
            }
            set
            {
                SetProperty(ref _configurationType, value);
                // The check runs after SetProperty and whenever NotSet is assigned, even if the
                // value was already NotSet. It re-enables features on whichever collection
                // AvailableFeatures currently holds, and any other value leaves the features as
                // they are. If AvailableFeatures has been set to null, assigning NotSet throws
                // NullReferenceException.
                if (_configurationType == ConfigurationType.NotSet)
                {
                    AvailableFeatures.EnableAll();
                }
            }
        }

        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                SetProperty(ref _connected, value);
            }
        }

        public bool SupportStatuses
        {
            get
            {
                return _supportStatuses;
            }
            set
            {
                SetProperty(ref _supportStatuses, value);
            }
        }

        public bool ConfigurationSecured
        {
            get
            {
                return _configurationSecured;
            }
            set
            {
                SetProperty(ref _configurationSecured, value);
            }
        }

        /// <summary>
        /// KeywordSupported and Keyword are independent, so a keyword can be stored while
        /// KeywordSupported is false; ConfigurationSecured is a third, separate flag.
        /// </summary>
        public bool KeywordSupported
        {
            get
            {
                return _keywordSupported;
            }
            set
            {
                SetProperty(ref _keywordSupported, value);
            }
        }

        public string Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                SetProperty(ref _keyword, value);
            }
        }

        /// <summary>
        /// ActiveSimLockEnabled and ReadRecordsEnabled are stored flags only; nothing in this class
        /// acts on them.
        /// </summary>
        public bool ActiveSimLockEnabled
        {
            get
            {
                return _activeSimLockEnabled;
            }
            set
            {
                SetProperty(ref _activeSimLockEnabled, value);
            }
        }

        public bool ReadRecordsEnabled
        {
            get
            {
                return _readRecordsEnabled;
            }
            set
            {
                SetProperty(ref _readRecordsEnabled, value);
            }
        }

        /// <summary>
        /// Replacing the collection does not call EnableAll on the new one, so it keeps its own
        /// state until ConfigurationType is next set to NotSet.
        /// </summary>
        public FeatureCollection AvailableFeatures
        {
            get
            {
                return _features;
            }
            set
            {
                SetProperty(ref _features, value);
            }
        }

        public bool Authorized
        {
            get
            {
                return _authorized;
            }
            set
            {
                SetProperty(ref _authorized, value);
            }
        }

        /// <summary>
        /// Holds whatever Key object is assigned, including null; Authorized is stored separately
        /// and is not derived from it.
        /// </summary>
        public Key Key
        {
            get
            {
                return _key;
            }
            set
            {
                SetProperty(ref _key, value);
            }
        }

        /// <summary>
        /// The public name AreParametesLoaded differs from the field name, so bindings and callers
        /// must use the property's spelling.
        /// </summary>
        public bool AreParametesLoaded
        {
            get
            {
                return _areParametersLoaded;
            }
            set
            {
                SetProperty(ref _areParametersLoaded, value);
            }
        }
    }
}
