/*
 * Holds a sensor id and name fixed at construction. Both setters are private, so only the
 * constructor assigns them, through the inherited SetProperty helper.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class LlsSensor : Model
    {
        private int _id;
        private string _name;

        public LlsSensor(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id
        {
            get { return _id; }
            private set { SetProperty(ref _id, value, "Id"); }
        }

        public string Name
        {
            get { return _name; }
            private set { SetProperty(ref _name, value, "Name"); }
        }
    }
}
