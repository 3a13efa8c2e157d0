namespace UI.Core.Conventions
{
    /// <summary>
    ///     Configuration type.
    /// </summary>
    public enum ConfigurationType
    {
        /// <summary>
        /// NotSet is 0, so an unassigned value means neither Online nor Offline.
        /// </summary>
        NotSet = 0,

        Online,

        Offline
    }
}
