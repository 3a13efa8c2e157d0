// The SIM cards of the device stand-in and their PINs. Text protocol (SimPinOperationCommand, FmbDevice.cs):
//   cfg_simpin:<code>:<pin>:<new pin> -> <SIMPIN_OP_RESULT>:<1 success|0>,<message>   (the message holds no ':' or ',')
//       code: 0 disable PIN protection, 1 enable it, 2 change the PIN, 3 enter the PIN, 4 switch the active SIM
// The operations act on the active SIM (ActiveSim 0 = SIM 1, 1 = SIM 2). cfg_info reports its state (Sim1State/Sim2State:
// Ready, PinNeed, PukNeed when blocked, Absent), the wrong PINs it has left (SimPinRetryCount) and whether it asks for
// its PIN (SimPinEnabled). A wrong PIN costs a retry; with none left the SIM is blocked. A right PIN gives all retries back.
namespace DeviceStandIn
{
    public sealed partial class FmbDevice
    {
        private const int SimPinRetries = 3;
        private int _otherSimPinRetryCount = SimPinRetries;
        private int _otherSimPinEnabled;

        /// <summary>SIM 1's PIN.</summary>
        public string Sim1Pin { get; set; } = "0000";

        /// <summary>SIM 2's PIN.</summary>
        private string Sim2Pin { get; set; } = "0000";

        partial void AddSecurityHandlers()
        {
            _textHandlers["cfg_simpin"] = SimPinOperation;
        }

        private string ActiveSimState
        {
            get { return ActiveSim == 0 ? Sim1State : Sim2State; }
            set
            {
                if (ActiveSim == 0)
                {
                    Sim1State = value;
                }
                else
                {
                    Sim2State = value;
                }
            }
        }

        private string ActiveSimPin
        {
            get { return ActiveSim == 0 ? Sim1Pin : Sim2Pin; }
            set
            {
                if (ActiveSim == 0)
                {
                    Sim1Pin = value;
                }
                else
                {
                    Sim2Pin = value;
                }
            }
        }

        private string SimPinOperation(string args)
        {
            string[] fields = args.Split(new[] { ':' }, 3);
            int code;
            if (fields.Length != 3 || !int.TryParse(fields[0], out code) || code < 0 || code > 4)
            {
                return SimPinReply(false, "Unknown operation");
            }
            string pin = fields[1];
            string newPin = fields[2];

            if (code == 4)
            {
                if ((ActiveSim == 0 ? Sim2State : Sim1State) == "Absent")
                {
                    return SimPinReply(false, "The other SIM is absent");
                }
                ActiveSim = ActiveSim == 0 ? 1 : 0;
                int retries = SimPinRetryCount;
                int enabled = SimPinEnabled;
                SimPinRetryCount = _otherSimPinRetryCount;
                SimPinEnabled = _otherSimPinEnabled;
                _otherSimPinRetryCount = retries;
                _otherSimPinEnabled = enabled;
                return SimPinReply(true, "SIM " + (ActiveSim + 1) + " is active");
            }
            if (ActiveSimState == "Absent")
            {
                return SimPinReply(false, "SIM absent");
            }
            if (SimPinRetryCount == 0)
            {
                return SimPinReply(false, "SIM blocked");
            }
            if (code == 3 && ActiveSimState != "PinNeed")
            {
                return SimPinReply(false, "PIN not needed");
            }
            if (code != 3 && ActiveSimState != "Ready")
            {
                return SimPinReply(false, "Enter the PIN first");
            }
            if (code == 2 && newPin.Length == 0)
            {
                return SimPinReply(false, "No new PIN");
            }
            if (pin != ActiveSimPin)
            {
                SimPinRetryCount--;
                if (SimPinRetryCount == 0)
                {
                    ActiveSimState = "PukNeed";
                    return SimPinReply(false, "Wrong PIN. SIM blocked");
                }
                return SimPinReply(false, "Wrong PIN. " + SimPinRetryCount + " attempts left");
            }

            SimPinRetryCount = SimPinRetries;
            switch (code)
            {
                case 0:
                    SimPinEnabled = 0;
                    return SimPinReply(true, "PIN protection disabled");
                case 1:
                    SimPinEnabled = 1;
                    return SimPinReply(true, "PIN protection enabled");
                case 2:
                    ActiveSimPin = newPin;
                    return SimPinReply(true, "PIN changed");
                default:
                    ActiveSimState = "Ready";
                    return SimPinReply(true, "PIN accepted");
            }
        }

        private static string SimPinReply(bool success, string message)
        {
            return "<SIMPIN_OP_RESULT>:" + (success ? "1" : "0") + "," + message + "\r";
        }
    }
}
