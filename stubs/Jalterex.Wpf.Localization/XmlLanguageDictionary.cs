// Stand-in (see LanguageDictionary.cs): reads every *.xml file of a culture folder,
// <Dictionary><Entry Key="label.x">Text</Entry><Entry Key="y"><SomeObject>…</SomeObject></Entry></Dictionary>.
// A text entry answers Translate; an entry holding an element answers Translate<T> by XmlSerializer.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Jalterex.Wpf.Localization
{
    public sealed class XmlLanguageDictionary : LanguageDictionary
    {
        private readonly Dictionary<string, XElement> _entries = new Dictionary<string, XElement>();

        public XmlLanguageDictionary(string culture, string folder)
        {
            Culture = culture;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                foreach (XElement entry in XDocument.Load(file).Root.Elements("Entry"))
                {
                    _entries[(string)entry.Attribute("Key")] = entry;
                }
            }
        }

        public string Culture { get; }

        protected override string Lookup(string key)
        {
            XElement entry;
            return key != null && _entries.TryGetValue(key, out entry) && !entry.HasElements ? entry.Value : null;
        }

        protected override T Lookup<T>(string key)
        {
            XElement entry;
            if (key == null || !_entries.TryGetValue(key, out entry) || !entry.HasElements)
            {
                return null;
            }
            using (var reader = entry.Elements().First().CreateReader())
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
