/*
 * Base for one socket's display row. It holds the parsed IP, network type, port and status as
 * public fields and builds the Socket text from them, leaving type, label, tooltip and type
 * visibility to subclasses.
 */
using System;
using System.Windows;
using UI.Core.Helpers.Extensions;
using Jalterex.Wpf.Localization;

namespace FMB.Configurator.DeviceInternalStatuses.Sockets.Model
{
    public abstract class SocketsModelBase
    {
        public string Ip;
        public NetworkType? NetworkType;
        public string Port;
        public Status? Status;
        
        public string Socket
        {
            get
            {
                if (Status == Sockets.Model.Status.Open && Status != null && Ip != null && Port != null && NetworkType != null)
                    return $"{Ip} : {Port} ({LanguageDictionary.Current.Translate(NetworkType.Value.GetAttributeOfTypeDescription())})";

                if (Status == null)
                    return null;

                return LanguageDictionary.Current.Translate((Status.Value.GetAttributeOfTypeDescription()));
            }
        }

        public abstract string Type { get; }
        public abstract string SocketLabel { get; }
        public abstract object SocketToolTip { get; }

        public abstract Visibility TypeVisibility { get; }

        protected SocketsModelBase(string ip, NetworkType? networkType, string port, Status? status)
        {
            Ip = ip;
            NetworkType = networkType;
            Port = port;
            Status = status;
        }
    }
}
