/*
 * Caches resource dictionaries by source URI in a static map, so only the first instance with a
 * given URI loads it and later ones merge that cached dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace FMB.Configurator
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        private Uri _sourceUri;
        public static Dictionary<Uri, ResourceDictionary> SharedDictionaries = new Dictionary<Uri, ResourceDictionary>();

        public new Uri Source
        {
            get { return _sourceUri; }
            set
            {
                _sourceUri = value;

                // A null Source throws here, because Dictionary does not accept null keys.
                if (!SharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    SharedDictionaries.Add(value, this);
                }
                else
                    MergedDictionaries.Add(SharedDictionaries[value]);
            }
        }

    }
}
