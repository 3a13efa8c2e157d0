namespace UI.Core.Localization
{
    /// <summary>
    /// The help text of a tooltip (F1), shown in the help panel.
    /// </summary>
    public class HelpObject
    {
        /// <summary>
        /// Both stay null unless set; nothing here gives them a default.
        /// </summary>
        public string Header { get; set; }

        public string Body { get; set; }
    }
}
