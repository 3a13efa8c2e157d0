/*
 * Holds the state behind a device status view: status entries keyed by a ushort identifier, IO
 * item statuses, sockets, capture directories with visibility flags, and LLS sensor data. The
 * constructor fills the dictionary with a fixed set of entries, each with a text key and a display
 * group. It then subscribes to each entry, so a change inside any of them is reported as a change
 * of InternalStatuses as a whole. The remaining members are stored values whose setters pass
 * through SetProperty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UI.Core.Helpers;
using UI.Core.Interfaces;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class DeviceInternalStatusesModel : ModelAbstract
    {
        private bool _showStatuses;
        /// <summary>
        /// Keyed by a numeric status identifier; the entries present at construction have their
        /// changes forwarded through internalStatus_PropertyChanged.
        /// </summary>
        private ObservableDictionary<ushort, InternalStatus> _internalStatuses;
        /// <summary>
        /// Both IO status collections hold InternalStatus items like the dictionary does, but those
        /// items are not subscribed to, so changes inside them raise no InternalStatuses
        /// notification.
        /// </summary>
        private ObservableCollection<InternalStatus> _ioItemExternalStatuses;
        private ObservableCollection<InternalStatus> _ioItemStatuses;
        /// <summary>
        /// Not created by the constructor, so it stays null until something assigns Sockets.
        /// </summary>
        private ObservableCollection<Sockets.Model.SocketsModelBase> _sockets;
        /// <summary>
        /// The three capture directories start as null and change only through their properties.
        /// </summary>
        private string _logCaptureDir;
        private string _dumpCaptureDir;
        private string _accCaptureDir;
        private bool _showLogOpen;
        private bool _showDumpOpen;
        private bool _showAccOpen;

        private ObservableCollection<LlsSensor> _llsSensors;

        /// <summary>
        /// Starts null, and nothing here checks that it is a member of LlsSensors.
        /// </summary>
        private LlsSensor _selectedSensor;

        private ObservableCollection<LlsMeasurement> _llsMeasurements;

        /// <summary>
        /// The four coefficients start at 0.0 and are only stored; no code in this class computes
        /// with them.
        /// </summary>
        private double _a0Coefficient;

        private double _a1Coefficient;

        private double _a2Coefficient;

        private double _a3Coefficient;

        public DeviceInternalStatusesModel()
        {
            // The IO and LLS collections are created empty here, so their getters return empty
            // collections rather than null from the start; Sockets is the exception.
            IoItemStatuses = new ObservableCollection<InternalStatus>();
            IoItemExternalStatuses = new ObservableCollection<InternalStatus>();
            // Each identifier must be unique because entries are added as dictionary keys. The
            // group is set per entry and does not follow the numeric ranges: inside the range
            // marked GnssStatus some entries go to Satellites or Location, and under Records two
            // pairs go to GprsTraffic and SmsCount. Two entries pass an extra typed value, a
            // ushort zero and an unsigned long zero, and belong to the Internal group.
            InternalStatuses = new ObservableDictionary<ushort, InternalStatus>
            {
                // DeviceInfo
                {0x300, new InternalStatus("status.device_name", InternalStatusGroup.DeviceInfo)},
                {0x301, new InternalStatus("status.device_imei", InternalStatusGroup.DeviceInfo)},
                {0x302, new InternalStatus("status.firmware_version", InternalStatusGroup.DeviceInfo)},
                {0x303, new InternalStatus("status.rtc_time", InternalStatusGroup.DeviceInfo)},
                {0x304, new InternalStatus("status.device_uptime", InternalStatusGroup.DeviceInfo)},
                {0x305, new InternalStatus("status.power_voltage", InternalStatusGroup.DeviceInfo)},
                {0x306, new InternalStatus("status.battery_voltage", InternalStatusGroup.DeviceInfo)},
                {0x307, new InternalStatus("status.battery_charge_level", InternalStatusGroup.DeviceInfo)},
                {0x308, new InternalStatus("status.battery_charge_status", InternalStatusGroup.DeviceInfo)},
                {0x309, new InternalStatus("status.sd_card_state", InternalStatusGroup.DeviceInfo)},
                {0x30A, new InternalStatus("status.free_space", InternalStatusGroup.DeviceInfo)},
                {0x30B, new InternalStatus("status.total_space", InternalStatusGroup.DeviceInfo)},
                // GnssStatus
                {0x100, new InternalStatus("status.fix_status", InternalStatusGroup.GnssStatus)},
                {0x101, new InternalStatus("status.module_status", InternalStatusGroup.GnssStatus)},
                {0x102, new InternalStatus("status.fix_time", InternalStatusGroup.GnssStatus)},
                {0x103, new InternalStatus("status.gga_satelites", InternalStatusGroup.Satellites)},
                {0x104, new InternalStatus("status.gsv_satelites", InternalStatusGroup.Satellites)},
                {0x105, new InternalStatus("status.galileo", InternalStatusGroup.Satellites)},
                {0x106, new InternalStatus("status.glonass", InternalStatusGroup.Satellites)},
                {0x107, new InternalStatus("status.beidou", InternalStatusGroup.Satellites)},
                {0x108, new InternalStatus("status.total_satellites", InternalStatusGroup.Satellites)},
                {0x109, new InternalStatus("status.latitude", InternalStatusGroup.Location)},
                {0x10A, new InternalStatus("status.longitude", InternalStatusGroup.Location)},
                {0x10B, new InternalStatus("status.altitude", InternalStatusGroup.Location)},
                {0x10C, new InternalStatus("status.speed", InternalStatusGroup.Location)},
                {0x10D, new InternalStatus("status.angle", InternalStatusGroup.Location)},
                {0x10E, new InternalStatus("status.hdop", InternalStatusGroup.Location)},
                {0x10F, new InternalStatus("status.pdop", InternalStatusGroup.Location)},
                {0x110, new InternalStatus("status.gnss_packets", InternalStatusGroup.GnssStatus)},
                {0x111, new InternalStatus("status.satellites_in_use", InternalStatusGroup.Satellites)},

                // GsmStatus
                {0x200, new InternalStatus("status.modem_status", InternalStatusGroup.GsmStatus)},
                {0x201, new InternalStatus("status.sim_state", InternalStatusGroup.GsmStatus)},
                {0x202, new InternalStatus("status.actual_operator_code", InternalStatusGroup.GsmStatus)},
                {0x203, new InternalStatus("status.signal_level", InternalStatusGroup.GsmStatus)},
                {0x204, new InternalStatus("status.gprs_status", InternalStatusGroup.GsmStatus)},

                //Records
                {0x21D, new InternalStatus("status.sent_records_count", InternalStatusGroup.Records)},
                {0x21E, new InternalStatus("status.last_record_send", InternalStatusGroup.Records)},
                {0x21F, new InternalStatus("status.last_server_response_time", InternalStatusGroup.Records)},
                {0x220, new InternalStatus("status.sent_data", InternalStatusGroup.GprsTraffic)},
                {0x221, new InternalStatus("status.received_data", InternalStatusGroup.GprsTraffic)},
                {0x222, new InternalStatus("status.sent_sms", InternalStatusGroup.SmsCount)},
                {0x223, new InternalStatus("status.received_sms", InternalStatusGroup.SmsCount)},

                // OBD LVCAN info
                {0x226, new InternalStatus("status.ond_vin", InternalStatusGroup.ObdLvcanInfo)},
                {0x227, new InternalStatus("status.obd_protocol", InternalStatusGroup.ObdLvcanInfo)},
                {0x228, new InternalStatus("status.program_number", InternalStatusGroup.ObdLvcanInfo)},
                {0x229, new InternalStatus("status.sw_version", InternalStatusGroup.ObdLvcanInfo)},

               
                {0x30C, new InternalStatus("status.fw_spec_id", InternalStatusGroup.DeviceInfo)}, 
                {0x30D, new InternalStatus("status.status_protocol_version", (ushort)0, InternalStatusGroup.Internal)}, 
                {0x30E, new InternalStatus("status.rs232_485", InternalStatusGroup.Maintanence)}, 
                {0x30F, new InternalStatus("status.dout", InternalStatusGroup.Maintanence)}, 
                {0x310, new InternalStatus("status.status_features", 0ul, InternalStatusGroup.Internal)} };


            // Only the entries present at this point are subscribed; entries added later, or a
            // dictionary assigned through InternalStatuses, do not raise the aggregated
            // notification when their own properties change.
            foreach (KeyValuePair<ushort, InternalStatus> pair in InternalStatuses)
            {
                pair.Value.PropertyChanged += internalStatus_PropertyChanged;
            }

            LlsSensors = new ObservableCollection<LlsSensor>();

            LlsMeasurements = new ObservableCollection<LlsMeasurement>();
        }

        /// <summary>
        /// Ignores which entry and which property changed and reports the whole InternalStatuses
        /// property instead, so a listener on this model learns of any entry change through one
        /// property name.
        /// </summary>
        private void internalStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("InternalStatuses");
        }

        public bool ShowStatuses
        {
            get { return _showStatuses; }
            set { SetProperty(ref _showStatuses, value); }
        }

        public ObservableDictionary<ushort, InternalStatus> InternalStatuses
        {
            get { return _internalStatuses; }
            set { SetProperty(ref _internalStatuses, value); }
        }

        public ObservableCollection<InternalStatus> IoItemExternalStatuses
        {
            get { return _ioItemExternalStatuses; }
            set { SetProperty(ref _ioItemExternalStatuses, value); }
        }

        public ObservableCollection<InternalStatus> IoItemStatuses
        {
            get { return _ioItemStatuses; }
            set { SetProperty(ref _ioItemStatuses, value); }
        }

        public ObservableCollection<Sockets.Model.SocketsModelBase> Sockets
        {
            get { return _sockets; }
            set { SetProperty(ref _sockets, value); }
        }

        public string LogCaptureDir
        {
            get { return _logCaptureDir; }
            set { SetProperty(ref _logCaptureDir, value); }
        }

        public string DumpCaptureDir
        {
            get { return _dumpCaptureDir; }
            set { SetProperty(ref _dumpCaptureDir, value); }
        }

        public string AccCaptureDir
        {
            get { return _accCaptureDir; }
            set { SetProperty(ref _accCaptureDir, value); }
        }

        /// <summary>
        /// The three open flags start false and are set independently of whether the matching
        /// capture directory has a value.
        /// </summary>
        public bool ShowLogOpen
        {
            get { return _showLogOpen; }
            set { SetProperty(ref _showLogOpen, value); }
        }

        public bool ShowDumpOpen
        {
            get { return _showDumpOpen; }
            set { SetProperty(ref _showDumpOpen, value); }
        }

        public bool ShowAccOpen
        {
            get { return _showAccOpen; }
            set { SetProperty(ref _showAccOpen, value); }
        }

        public ObservableCollection<LlsSensor> LlsSensors
        {
            get { return _llsSensors; }
            set { SetProperty(ref _llsSensors, value); }
        }

        public LlsSensor SelectedSensor
        {
            get { return _selectedSensor; }
            set { SetProperty(ref _selectedSensor, value); }
        }

        public ObservableCollection<LlsMeasurement> LlsMeasurements
        {
            get { return _llsMeasurements; }
            set { SetProperty(ref _llsMeasurements, value); }
        }
        /// <summary>
        /// Gets or sets the coefficient.
        /// </summary>
        /// <value>
        /// The coefficient.
        /// </value>
        public double A0Coefficient
        {
            get { return _a0Coefficient; }
            set { SetProperty(ref _a0Coefficient, value); }
        }

        /// <summary>
        /// A1 through A3 work like A0: a stored value whose setter goes through SetProperty.
        /// </summary>
        public double A1Coefficient
        {
            get { return _a1Coefficient; }
            set { SetProperty(ref _a1Coefficient, value); }
        }

        public double A2Coefficient
        {
            get { return _a2Coefficient; }
            set { SetProperty(ref _a2Coefficient, value); }
        }

        public double A3Coefficient
        {
            get { return _a3Coefficient; }
            set { SetProperty(ref _a3Coefficient, value); }
        }

    }
}
