/*
 * Socket row that carries a usage enum value. Its Type column is always visible and shows the
 * translated description of that usage, and every row of this kind shares the same generic socket
 * tooltip.
 */
using System;
using System.Windows;
using UI.Core.Helpers.Extensions;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.DeviceInternalStatuses.Sockets.Model
{
    public class SocketsModelWithUsage : SocketsModelBase
    {
        private readonly Enum _usage;

        public SocketsModelWithUsage(string ip, 
            NetworkType? networkType,
            string port,
            Status? status, 
            Enum usage) : base(ip, networkType, port, status)
        {
            _usage = usage;
        }

        public override string Type
        {
            get { return LanguageDictionary.Current.Translate((_usage.GetAttributeOfTypeDescription())); }
        }

        public override string SocketLabel
        {
            // The label is socket zero's when the usage is a Sock0Usage; any other enum type,
            // including Sock1Usage, is labelled as socket one.
            get { return LanguageDictionary.Current.Translate((_usage is Sock0Usage ? SocketNumber.Zero : SocketNumber.One).GetAttributeOfTypeDescription()); }
        }

        public override object SocketToolTip
        {
            get { return LanguageDictionary.Current.Translate("status.socket.tooltip", null, "Socket"); }
        }

        public override Visibility TypeVisibility
        {
            get { return Visibility.Visible; }
        }
    }
}
