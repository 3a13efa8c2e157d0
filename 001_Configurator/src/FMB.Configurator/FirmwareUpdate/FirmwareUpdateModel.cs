/*
 * Holds the display state for a firmware update: status and wait messages, an error flag, three
 * show flags, a percentage, a port name and timer text. Each setter stores its value through the
 * base class's SetProperty and passes the property name as a string literal. Nothing here computes
 * or checks values; callers set them.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.FirmwareUpdate
{
    public class FirmwareUpdateModel : Model
    {
        private string _message;
        private string _waitMessage;
        private bool _isError;
        private bool _showPercentege;
        private bool _showWait;
        private bool _showTimer;
        private int _percentage;
        private string _portName;
        private string _timer;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value, "Message"); }
        }
        public string WaitMessage
        {
            get { return _waitMessage; }
            set { SetProperty(ref _waitMessage, value, "WaitMessage"); }
        }
        public bool IsError
        {
            get { return _isError; }
            set { SetProperty(ref _isError, value, "IsError"); }
        }
        public bool ShowPercentege
        {
            get { return _showPercentege; }
            // The misspelled name appears in both the property and its literal. The compiler does
            // not check literals, so renaming one needs the other changed too.
            set { SetProperty(ref _showPercentege, value, "ShowPercentege");  }
        }
        public bool ShowWait
        {
            get { return _showWait; }
            set { SetProperty(ref _showWait, value, "ShowWait"); }
        }
        public bool ShowTimer
        {
            get { return _showTimer; }
            set { SetProperty(ref _showTimer, value, "ShowTimer"); }
        }
        /// <summary>
        /// Any int is stored as given; no 0–100 range is enforced here.
        /// </summary>
        public int Percentage
        {
            get { return _percentage; }
            set { SetProperty(ref _percentage, value, "Percentage"); }
        }
        public string PortName
        {
            get { return _portName; }
            set { SetProperty(ref _portName, value, "PortName"); }
        }
        /// <summary>
        /// Held as ready-made text rather than a time value, so callers do the formatting.
        /// </summary>
        public string Timer
        {
            get { return _timer; }
            set { SetProperty(ref _timer, value, "Timer"); }
        }
    }
}
