using System.Collections.Generic;

namespace UI.Core.Services.ExtensionsService
{
    /// <summary>
    /// The extension keys registered in this program, by key text. Only a valid key is taken.
    /// </summary>
    public class ExtensionsService
    {
        private readonly Dictionary<string, Key> _keys = new Dictionary<string, Key>();

        public IReadOnlyDictionary<string, Key> Keys => _keys;

        public bool Register(Key key)
        {
            if (key == null || !key.IsValid || _keys.ContainsKey(key.Value))
            {
                return false;
            }
            _keys.Add(key.Value, key);
            return true;
        }

        public bool RemoveKey(Key key)
        {
            return key != null && _keys.Remove(key.Value);
        }
    }
}
