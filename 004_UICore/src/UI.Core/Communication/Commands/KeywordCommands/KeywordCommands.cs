namespace UI.Core.Communication.Commands.KeywordCommands
{
    // Keyword commands of the text protocol (formats in TextCommand); each is answered by a KeywordResponse.
    public sealed class SetKeywordCommand : TextCommand
    {
        /// <summary>
        /// Keywords are inserted as given. They must hold no ':' or CR, because ':' separates
        /// fields and CR ends the command.
        /// </summary>
        public SetKeywordCommand(string keyword, string keywordRepeat) : base($"cfg_keyword_set:{keyword}:{keywordRepeat}")
        {
        }
    }

    public sealed class EnterKeywordCommand : TextCommand
    {
        public EnterKeywordCommand(string keyword) : base($"cfg_keyword_enter:{keyword}")
        {
        }
    }

    public sealed class ChangeKeywordCommand : TextCommand
    {
        public ChangeKeywordCommand(string oldKeyword, string newKeyword) : base($"cfg_keyword_change:{oldKeyword}:{newKeyword}")
        {
        }
    }

    public sealed class RemoveKeywordCommand : TextCommand
    {
        /// <summary>
        /// Commands without an argument share one instance behind a private constructor. Nothing in
        /// them changes after construction.
        /// </summary>
        public static readonly RemoveKeywordCommand Default = new RemoveKeywordCommand();

        private RemoveKeywordCommand() : base("cfg_keyword_remove")
        {
        }
    }

    public sealed class GetKeywordStatusCommand : TextCommand
    {
        public static readonly GetKeywordStatusCommand Default = new GetKeywordStatusCommand();

        private GetKeywordStatusCommand() : base("cfg_keyword_status")
        {
        }
    }

    public sealed class GetKeywordUnlockCommand : TextCommand
    {
        public static readonly GetKeywordUnlockCommand Default = new GetKeywordUnlockCommand();

        /// <summary>
        /// Its reply is &lt;UNLCKCODE&gt;:&lt;code&gt;, as listed in TextCommand.
        /// </summary>
        private GetKeywordUnlockCommand() : base("cfg_keyword_unlockcode")
        {
        }
    }

    public sealed class UnlockCommand : TextCommand
    {
        public UnlockCommand(string code) : base($"cfg_keyword_unlock:{code}")
        {
        }
    }
}
