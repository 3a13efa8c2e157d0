/*
 * A reply whose subclasses decode its bytes into an optional typed value.
 */
using Jalterex.Functional;

namespace SerialPortWrapper.Response
{
    public abstract class ResponseValueBase<T> : ResponseBase
    {
        protected ResponseValueBase(byte[] bytes) : base(bytes)
        {
        }

        public abstract Maybe<T> GetResponseValues();
    }
}
