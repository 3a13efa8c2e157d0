/*
 * Holds an output's zero-based index and text state, each stored through the inherited SetProperty
 * helper with its property name.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class Dout : Model
    {
        private int _id;
        private string _state;

        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, "Id"); }
        }

        public int DisplayId
        {
            // Read-only and derived from the stored index, so Id 0 shows as 1.
            get { return _id + 1; }
        }

        public string State
        {
            get { return _state; }
            set { SetProperty(ref _state, value, "State"); }
        }
    }
}
