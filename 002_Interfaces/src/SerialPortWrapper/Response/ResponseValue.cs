/*
 * Pairs a key with a value read from a reply. Id turns the key into a number, Data returns Value,
 * and ToString prints "key:value".
 */
using System.Globalization;

namespace SerialPortWrapper.Response
{
    public class ResponseValue
    {
        public ResponseValue(object key, object value)
        {
            Key = key;
            Value = value;
        }

        public object Key { get; }

        public object Value { get; }

        // The key as a number (parameter or property id); -1 when the key is not one.
        public int Id
        {
            get
            {
                switch (Key)
                {
                    case int id:
                        return id;
                    case null:
                        return -1;
                }

                // Other keys are printed with the invariant culture and then parsed: a short or
                // long key 12 prints "12" and gives 12, while an enum key prints its name and
                // gives -1.
                return int.TryParse(System.Convert.ToString(Key, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
                    ? parsed
                    : -1;
            }
        }

        public object Data => Value;

        public override string ToString()
        {
            return $"{Key}:{Value}";
        }
    }
}
