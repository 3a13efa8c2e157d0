/*
 * Wraps a delegate that turns a T into bytes and records typeof(T), so callers can ask which type
 * the wrapper handles.
 */
using System;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class ValueToBytesConverter<T>
    {
        private readonly Func<T, byte[]> _func;

        public Type Type { get; private set; }

        public ValueToBytesConverter(Func<T, byte[]> func)
        {
            _func = func;
            Type = typeof (T);
        }

        public byte[] Convert(T data)
        {
            return _func.Invoke(data);
        }
    }
}
