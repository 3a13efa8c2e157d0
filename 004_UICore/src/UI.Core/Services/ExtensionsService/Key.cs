namespace UI.Core.Services.ExtensionsService
{
    /// <summary>
    /// An extension key: the licence that opens a customer specification (SpecId) for a device.
    /// The maker's key format and its signature check are not part of this source, so <see cref="Create"/> can verify
    /// no string: every key typed in is refused (IsValid false), and the licence check stays in force.
    /// </summary>
    public sealed class Key
    {
        public Key(string name, string value, int specId, string description, bool isValid)
        {
            Name = name;
            Value = value;
            SpecId = specId;
            Description = description;
            IsValid = isValid;
        }

        public string Name { get; }

        public string Value { get; }

        public int SpecId { get; }

        public string Description { get; }

        public bool IsValid { get; }

        public static Key Create(string value)
        {
            return new Key(value, value, 0, "Invalid key", false);
        }
    }
}
