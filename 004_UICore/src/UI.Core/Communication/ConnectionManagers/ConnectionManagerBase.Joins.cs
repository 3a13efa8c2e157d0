using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.ConnectionManagers
{
    /// <summary>
    /// The names under which the pieces of this class call members that another piece holds under another name.
    /// </summary>
    public abstract partial class ConnectionManagerBase
    {
        private Result<int> ReadResponsePacket(ResponseBase response) => GetSetParametersValue(response);

        private Result<int> GetDeviceIMEI(ResponseBase response) => GetStoreConfigurationValue(response);

        private Result<T> ReadCommandResultPacket<T>(ResponseBase response) where T : class
        {
            Maybe<object> info = typeof(T) == typeof(KeywordInfo)
                ? GetKeywordInfo(response).Map(value => (object)value)
                : GetSimOperationInfoValues(response).Map(value => (object)value);
            return info.Map(value => (T)value).ToResult($"Invalid {typeof(T).Name} response");
        }

        private Maybe<KeywordInfo> CreateKeywordInfo(ResponseBase response) => GetKeywordInfo(response);

        private Maybe<KeywordInfo> KeywordGet(ResponseBase response) => GetKeywordInfo(response);

        private Maybe<BluetoothControlInfo> parseResult(ResponseBase response) => ToBluetoothControlInfo1(response);

        private Maybe<BluetoothControlInfo> parseResponse(ResponseBase response) => ToBluetoothControlInfo2(response);

        private Maybe<BluetoothControlInfo> parsePinResponse(ResponseBase response) => ToBluetoothControlInfo3(response);

        private Maybe<BluetoothControlInfo> parsePairingResponse(ResponseBase response) => ToBluetoothControlInfo4(response);

        private Maybe<BluetoothControlInfo> ExtractControlDataFrom(ResponseBase response) => ToBluetoothControlInfo5(response);

        private Maybe<BluetoothControlInfo> CheckBluetoothFunctional(ResponseBase response) => ToBluetoothControlInfo6(response);

        private Task<Result> Reset() => Link.CloseConnection();

        private Task<Result> DisconnectDevice() => Link.CloseConnection();
    }
}
