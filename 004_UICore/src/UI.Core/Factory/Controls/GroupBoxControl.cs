/*
 * Container control holding nested controls with a header and layout orientation. Its localization
 * keys are derived from the header text.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using UI.Core.Localization;
using UI.Core.Conventions;

namespace UI.Core.Factory.Controls
{
    public class GroupBoxControl : ControlBase, ILocalizable
    {
        private ObservableCollection<ControlBase> _controls;
        private string _header;
        private Orientation _orientation;

        public GroupBoxControl(string header, Orientation orientation)
        {
            Header = header;
            Orientation = orientation;
            Controls = new ObservableCollection<ControlBase>();
        }

        public override ControlType ControlType
        {
            get { return ControlType.GroupBox; }
        }

        public ObservableCollection<ControlBase> Controls
        {
            get { return _controls; }
            set { SetProperty(ref _controls, value); }
        }

        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public string PropertyId { get; private set; }

        public string LocalizationKey
        {
            // Lowercases the header and turns each "/" and space into "_". For example, "GPS /
            // Speed" becomes "group.gps___speed". A null Header throws.
            get { return string.Format("group.{0}", Header.ToLowerInvariant().Replace("/", "_").Replace(" ", "_")); }
        }

        public string TooltipLocalizationKey
        {
            // For example: "group.gps___speed.tooltip".
            get { return string.Format("{0}.tooltip", LocalizationKey); }
        }

        public string UnlocalizedValue
        {
            get { return Header; }
        }

        public object[] Params { get; private set; }

        public Orientation Orientation
        {
            get { return _orientation; }
            set { SetProperty(ref _orientation, value); }
        }
    }
}
