/*
 * Socket row identified only by its socket number. It has no Type text and a collapsed Type
 * column, and its label and tooltip are both translated from the number's description.
 */
using System.Windows;
using UI.Core.Helpers.Extensions;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.DeviceInternalStatuses.Sockets.Model
{
    public class SocketsModelWithoutUsage : SocketsModelBase
    {
        private readonly SocketNumber _socketNumber;

        public SocketsModelWithoutUsage(string ip, 
            NetworkType? networkType,
            string port, 
            Status? status,
            SocketNumber socketNumber) : base(ip, networkType, port, status)
        {
            _socketNumber = socketNumber;
        }

        public override string Type
        {
            get { return null; }
        }

        public override string SocketLabel
        {
            get { return LanguageDictionary.Current.Translate(_socketNumber.GetAttributeOfTypeDescription()); }
        }

        public override object SocketToolTip
        {
            // The tooltip key is the description plus ".tooltip", following the same suffix
            // pattern InternalStatus uses for its own tooltip keys.
            get { return LanguageDictionary.Current.Translate($"{_socketNumber.GetAttributeOfTypeDescription()}.tooltip"); }
        }

        public override Visibility TypeVisibility
        {
            get { return Visibility.Collapsed; }
        }
    }
}
