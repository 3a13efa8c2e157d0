namespace FMB.Configurator
{
    /// <summary>
    /// Literal values shared across the configurator's views.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The caption of a menu separator.
        /// </summary>
        public const string Line = "──────────";
    }
}
