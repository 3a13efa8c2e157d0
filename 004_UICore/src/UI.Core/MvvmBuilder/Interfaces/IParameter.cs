namespace UI.Core.MvvmBuilder.Interfaces
{
    /// <summary>
    /// Describes base parameter interface.
    /// </summary>
    internal interface IParameter
    {
        /// <summary>
        /// Parameter value.
        /// </summary>
        object Value { get; set; }
    }
}
