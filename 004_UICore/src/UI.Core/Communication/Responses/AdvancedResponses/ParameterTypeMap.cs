using System;
using System.Collections.Generic;
using System.Linq;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// Mapping table of different types
    /// </summary>
    public static class ParameterTypeMap
    {
        /// <summary>
        /// Table of all types
        /// </summary>
        public static readonly List<ParameterType> ParameterTypes = new List<ParameterType>
        {
            new ParameterType(0x00, typeof(byte)),
            new ParameterType(0x01, typeof(sbyte)),

            new ParameterType(0x02, typeof(short)),
            new ParameterType(0x03, typeof(ushort)),

            new ParameterType(0x04, typeof(int)),
            new ParameterType(0x05, typeof(uint)),

            new ParameterType(0x06, typeof(long)),
            new ParameterType(0x07, typeof(ulong)),

            new ParameterType(0x08, typeof(float)),
            new ParameterType(0x09, typeof(double)),

            new ParameterType(0x11, typeof(byte[])),
            new ParameterType(0x10, typeof(string))
        };

        /// <summary>
        /// Gets parameter type from table by byte
        /// </summary>
        /// <param name="b">mapping byte</param>
        /// <returns>parameter type from table by provided byte</returns>
        public static ParameterType GetParameterType(byte b)
        {
            // Returns null when no entry carries this byte. Only the first match counts, so a byte
            // listed twice would hide the later entry.
            return ParameterTypes.FirstOrDefault(x => x.Byte == b);
        }

        /// <summary>
        /// Get parameter type from the mapping table by generic type
        /// </summary>
        /// <typeparam name="T">generic type</typeparam>
        /// <returns>parameter type from the mapping table by generic type</returns>
        public static ParameterType GetParameterType<T>()
        {
            // The type must match exactly: a nullable or derived type finds no entry and gets
            // null, and byte and byte[] are separate entries.
            return ParameterTypes.FirstOrDefault(x => x.Type == typeof(T));
        }
    }

    /// <summary>
    /// A combination of byte and .Net type
    /// </summary>
    public class ParameterType
    {
        /// <summary>
        /// Mapping byte value
        /// </summary>
        public byte Byte{ get; private set; }

        /// <summary>
        /// Mapping .Net type
        /// </summary>
        public Type Type{ get; private set; }

        /// <param name="b">Mapping byte</param>
        /// <param name="type">Mapping .Net type</param>
        public ParameterType(byte b, Type type)
        {
            Byte = b;
            Type = type;
        }
    }
}
