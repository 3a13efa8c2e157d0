using Jalterex.WPF.Base;
using UI.Core.Helpers;

namespace FMB.Configurator.Security
{
    /// <summary>
    /// One SIM card of the security page: its state as the device reports it, the PINs the user types for the
    /// operations, and the device's answer to the last operation.
    /// </summary>
    public class SimPinModel : Model
    {
        /// <summary>
        /// Each operation keeps its own PIN field, so typing a PIN for one operation leaves the
        /// PINs typed for the others untouched.
        /// </summary>
        private SimStatus _simStatus;
        private string _enterPin;
        private string _enablePin;
        private string _disablePin;
        private string _changePin1;
        private string _changePin2;
        private bool _active;
        private bool _showError;
        private bool _showSuccess;
        private string _message;
        private int _retryLeft;
        private bool _simLockEnabled;

        /// <summary>
        /// The SIM number is fixed here for the model's life; every other value starts at its
        /// default (no PIN typed, no message, zero retries left) until it is set.
        /// </summary>
        public SimPinModel(int sim)
        {
            Sim = sim;
        }

        /// <summary>The SIM's number: 1 or 2.</summary>
        public int Sim { get; private set; }

        public SimStatus SimStatus
        {
            get { return _simStatus; }
            set { SetProperty(ref _simStatus, value); }
        }

        public string EnterPin
        {
            get { return _enterPin; }
            set { SetProperty(ref _enterPin, value); }
        }

        public string EnablePin
        {
            get { return _enablePin; }
            set { SetProperty(ref _enablePin, value); }
        }

        public string DisablePin
        {
            get { return _disablePin; }
            set { SetProperty(ref _disablePin, value); }
        }

        /// <summary>
        /// ChangePin1 and ChangePin2 are the two PINs of the change operation, kept apart from the
        /// PINs of the other operations.
        /// </summary>
        public string ChangePin1
        {
            get { return _changePin1; }
            set { SetProperty(ref _changePin1, value); }
        }

        public string ChangePin2
        {
            get { return _changePin2; }
            set { SetProperty(ref _changePin2, value); }
        }

        /// <summary>True while this SIM is the device's active SIM (only the active SIM's PIN can be operated).</summary>
        public bool Active
        {
            get { return _active; }
            set { SetProperty(ref _active, value); }
        }

        /// <summary>
        /// ShowError and ShowSuccess are separate flags; nothing here keeps them from both being
        /// true at once.
        /// </summary>
        public bool ShowError
        {
            get { return _showError; }
            set { SetProperty(ref _showError, value); }
        }

        public bool ShowSuccess
        {
            get { return _showSuccess; }
            set { SetProperty(ref _showSuccess, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        /// <summary>Wrong PINs left before the SIM blocks.</summary>
        public int RetryLeft
        {
            get { return _retryLeft; }
            set { SetProperty(ref _retryLeft, value); }
        }

        /// <summary>True when the SIM asks for its PIN at start (PIN protection on).</summary>
        public bool SimLockEnabled
        {
            get { return _simLockEnabled; }
            set { SetProperty(ref _simLockEnabled, value); }
        }
    }
}
