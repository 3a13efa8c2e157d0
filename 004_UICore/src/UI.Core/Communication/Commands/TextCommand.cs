using System.Text;
using SerialPortWrapper.Interfaces;

namespace UI.Core.Communication.Commands
{
    /// <summary>
    /// A command of the text ("cfg") protocol. The device documentation does not give the request bytes, so the format is chosen here,
    /// once: the command text in ASCII, ended by CR. The replies are CR-ended text as the response classes parse them.
    ///   cfg_connect → &lt;CFG_CONNECT&gt;            cfg_log_off → &lt;LOG_OFF&gt;             cfg_log_on → (none)
    ///   cfg_info → cfg_info:&lt;ParameterId&gt;:&lt;value&gt; rows   cfg_disconnect → (none)       cfg_reboot → (none, the link drops)
    ///   cfg_readcfg → &lt;READCFG&gt; &lt;id&gt;:&lt;value&gt; rows &lt;READCFG_END&gt;cfg_count:&lt;rows&gt;, ended by 23,28,20,0,13 (ReadConfigurationResponse
    ///     takes the rows between the first '&gt;' and the last '&lt;')
    ///   cfg_setparam:&lt;id&gt;:&lt;value&gt;;… → &lt;SETPARAM_RESULT&gt;:&lt;count set&gt; (0: refused)     cfg_store → &lt;STORE_RESULT&gt;:0 (ok), 1 refused
    ///   cfg_default → &lt;ok&gt;                      cfg_simpin:&lt;code&gt;:&lt;pin&gt;:&lt;new pin&gt; → &lt;SIMPIN_OP_RESULT&gt;:a,b
    ///   cfg_keyword_{set:k:repeat|enter:k|change:old:new|remove|status|unlock:code} → &lt;KEYWORD&gt;:success,secured,authorized,locked,retries
    ///   cfg_keyword_unlockcode → &lt;UNLCKCODE&gt;:&lt;code&gt;
    ///   cfg_bt:&lt;group&gt;:&lt;subcommand&gt;[:&lt;argument&gt;] → &lt;BT&gt;:&lt;group&gt;,&lt;subcommand&gt;,&lt;values…&gt; (BluetoothControlResponse)
    /// </summary>
    public abstract class TextCommand : ICommand
    {
        /// <summary>
        /// Text is the command without the CR, which Bytes adds, so Text must not end with one.
        /// </summary>
        protected TextCommand(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// A new array is built on each read. ASCII encoding turns any non-ASCII character into
        /// '?', so keywords, PINs and arguments must be ASCII. The CR ends the command for the
        /// device.
        /// </summary>
        public byte[] Bytes => Encoding.ASCII.GetBytes(Text + "\r");
    }

    public sealed class ConnectCommand : TextCommand
    {
        /// <summary>
        /// This argument-free command is a single shared instance with a private constructor, and
        /// so are the ones below.
        /// </summary>
        public static readonly ConnectCommand Default = new ConnectCommand();

        private ConnectCommand() : base("cfg_connect")
        {
        }
    }

    public sealed class InfoCommand : TextCommand
    {
        public static readonly InfoCommand Default = new InfoCommand();

        private InfoCommand() : base("cfg_info")
        {
        }
    }

    public sealed class DisableLogCommand : TextCommand
    {
        public static readonly DisableLogCommand Default = new DisableLogCommand();

        private DisableLogCommand() : base("cfg_log_off")
        {
        }
    }

    /// <summary>
    /// The device sends no reply to this command, so nothing should wait for one.
    /// </summary>
    public sealed class EnableLogCommand : TextCommand
    {
        public static readonly EnableLogCommand Default = new EnableLogCommand();

        private EnableLogCommand() : base("cfg_log_on")
        {
        }
    }

    public sealed class DisconnectCommand : TextCommand
    {
        public static readonly DisconnectCommand Default = new DisconnectCommand();

        private DisconnectCommand() : base("cfg_disconnect")
        {
        }
    }

    /// <summary>
    /// There is no reply and the link drops, so a read after this would only time out.
    /// </summary>
    public sealed class RebootCommand : TextCommand
    {
        public static readonly RebootCommand Default = new RebootCommand();

        private RebootCommand() : base("cfg_reboot")
        {
        }
    }

    public sealed class ReadConfigurationCommand : TextCommand
    {
        public static readonly ReadConfigurationCommand Default = new ReadConfigurationCommand();

        private ReadConfigurationCommand() : base("cfg_readcfg")
        {
        }
    }

    public sealed class ResetToDefaultCommand : TextCommand
    {
        public static readonly ResetToDefaultCommand Default = new ResetToDefaultCommand();

        private ResetToDefaultCommand() : base("cfg_default")
        {
        }
    }

    public sealed class SimPinOperationCommand : TextCommand
    {
        /// <summary>
        /// The operation goes as its enum number. Empty PINs still keep their ':', so the text
        /// always has four fields.
        /// </summary>
        public SimPinOperationCommand(Conventions.SimPinOperationCode operationCode, string currentPin, string newPin)
            : base($"cfg_simpin:{(int)operationCode}:{currentPin}:{newPin}")
        {
        }
    }
}
