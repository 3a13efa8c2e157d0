namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// A text parameter (ParameterType string, mac, pin or lls).
    /// </summary>
    public sealed class StringDynamicProperty : DynamicProperty<string>
    {
        public StringDynamicProperty(string defaultValue, int maxLength)
        {
            DefaultValue = defaultValue ?? string.Empty;
            MaxLength = maxLength;
        }

        public int MaxLength { get; private set; }

        protected override string Coerce(string value)
        {
            return value ?? string.Empty;
        }
    }
}
