/*
 * Code-behind for a user control that exposes the socket rows built by MapSocketModel.Map through
 * a bindable Sockets dependency property.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using FMB.Configurator.DeviceInternalStatuses.Sockets.Model;

namespace FMB.Configurator.DeviceInternalStatuses.Sockets
{
    public partial class SocketsView : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default value is null and no change callback runs;
        /// the CLR wrapper below only forwards to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty SocketsProperty = DependencyProperty.Register("Sockets",
           typeof(ObservableCollection<SocketsModelBase>), typeof(SocketsView));

        public SocketsView()
        {
            InitializeComponent();
        }

        public ObservableCollection<SocketsModelBase> Sockets
        {
            get { return (ObservableCollection<SocketsModelBase>)GetValue(SocketsProperty); }
            set { SetValue(SocketsProperty, value); }
        }
    }
}
