namespace UI.Core.Localization
{
    /// <summary>
    /// A tooltip as a language dictionary holds it (an entry "{key}.tooltip" holding a ToolTipObject element).
    /// </summary>
    public class ToolTipObject
    {
        public bool InfoAvaliable { get; set; }

        /// <summary>
        /// Header and body stay null unless the dictionary entry sets them.
        /// </summary>
        public string ToolTipHeader { get; set; }

        public string ToolTipBody { get; set; }

        /// <summary>
        /// The tooltip belongs to no parameter, so no id is shown.
        /// </summary>
        public bool Parameterless { get; set; }

        /// <summary>
        /// The id shown with the tooltip unless Parameterless is set.
        /// </summary>
        public int Id { get; set; }

        public bool HaveDescription { get; set; }

        /// <summary>
        /// The help shown on F1 while the tooltip is open.
        /// </summary>
        public HelpObject HelpObject { get; set; }
    }
}
