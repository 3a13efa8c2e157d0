/*
 * Internal generic interface whose only member yields the parsed value as T.
 */
namespace UI.Core.Communication.Responses.AdvancedResponses
{
    interface IResponseParser<T>
    {
        T GetValue();
    }
}
