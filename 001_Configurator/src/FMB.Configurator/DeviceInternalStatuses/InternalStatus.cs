/*
 * Describes one named status entry with a group, an untyped value, a tooltip key and a WPF
 * visibility. Constructors that take a value make the entry Visible, while the others leave it
 * Collapsed, so an entry shows only once a value is supplied. Each constructor that takes a name
 * derives the tooltip key from it, and MapSocketModel relies on this split by seeding valueless
 * placeholders and later replacing them with valued copies.
 */
using System.Windows;
using Jalterex.WPF.Base;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class InternalStatus : Model
    {
        private Visibility _visibility;
        private InternalStatusGroup _group;
        private object _value;
        private string _name;
        private string _toolTip;


        public Visibility Visibility
        {
            get { return _visibility; }
            set { SetProperty(ref _visibility, value, "Visibility"); }
        }

        public InternalStatusGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value, "Group"); }
        }

        public object Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value, "Value"); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set { SetProperty(ref _toolTip, value, "ToolTip"); }
        }

        /// <summary>
        /// Leaves name, group, value and tooltip unset and only hides the entry.
        /// </summary>
        public InternalStatus()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Placeholder form: it stays Collapsed with a null Value until it is replaced by an
        /// instance built with a value.
        /// </summary>
        public InternalStatus(string name, InternalStatusGroup group)
        {
            Visibility = Visibility.Collapsed;

            Group = group;
            Name = name;
            // Name must be assigned first because the key is read back from the property, e.g.
            // "status.sock_0_IP" gives "status.sock_0_IP.tooltip".
            ToolTip = $"{Name}.tooltip";
        }

        public InternalStatus(string name, object value)
        {
            Visibility = Visibility.Visible;

            Name = name;
            Value = value;
            ToolTip = $"{Name}.tooltip";
        }

        /// <summary>
        /// Used when a placeholder is refilled: name and group are copied over and the entry
        /// becomes Visible.
        /// </summary>
        public InternalStatus(string name, object value, InternalStatusGroup group)
        {
            Visibility = Visibility.Visible;

            Group = group;
            Name = name;
            Value = value;
            ToolTip = $"{Name}.tooltip";
        }
    }
}
