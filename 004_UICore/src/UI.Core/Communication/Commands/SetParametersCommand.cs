/*
 * Builds cfg_setparam text commands from parameter id/value pairs and splits any number of pairs
 * into commands of at most 20 pairs each. Create buffers the input and yields one command per
 * chunk. CreateCommands first turns a dictionary's entries into SetParameter pairs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UI.Core.Communication.Commands
{
    public sealed class SetParameter
    {
        public SetParameter(int id, object value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; }

        public object Value { get; }
    }

    /// <summary>
    /// cfg_setparam:&lt;id&gt;:&lt;value&gt;;&lt;id&gt;:&lt;value&gt;… (format in TextCommand); the device answers &lt;SETPARAM_RESULT&gt;:&lt;count set&gt;.
    /// </summary>
    public sealed class SetParametersCommand : TextCommand
    {
        private const int MaxParametersPerCommand = 20;

        /// <summary>
        /// Writes each pair as id:value, joined by ';', and formats values with invariant culture,
        /// so 1.5 is written as "1.5" on any locale.
        /// </summary>
        private SetParametersCommand(IReadOnlyCollection<SetParameter> parameters)
            : base("cfg_setparam:" + string.Join(";", parameters.Select(p => p.Id + ":" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))))
        {
            ParameterCount = parameters.Count;
        }

        public int ParameterCount { get; }

        public int Header => ParameterCount;

        public static IEnumerable<SetParametersCommand> Create(IEnumerable<SetParameter> parameters)
        {
            // This iterator runs only when its result is first enumerated.
            List<SetParameter> all = parameters.ToList();
            // Steps by 20: 45 pairs give commands of 20, 20 and 5 pairs, and an empty input gives
            // no command.
            for (int i = 0; i < all.Count; i += MaxParametersPerCommand)
            {
                yield return new SetParametersCommand(all.Skip(i).Take(MaxParametersPerCommand).ToList());
            }
        }

        public static IEnumerable<SetParametersCommand> CreateCommands(Dictionary<int, object> propertyEntries)
        {
            return Create(propertyEntries.Select(pair => new SetParameter(pair.Key, pair.Value)));
        }
    }
}
