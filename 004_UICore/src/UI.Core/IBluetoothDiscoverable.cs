using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Jalterex.Functional;
using SerialPortWrapper.Response;
using UI.Core.Communication;

namespace UI.Core
{
    /// <summary>
    /// Methods are named after the BT* sub-commands of CommandId.BTControl. Only the two BLE calls
    /// return id-keyed values.
    /// </summary>
    public interface IBluetoothDiscoverable
    {
        Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken);
        Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken);
        Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken);
        /// <summary>
        /// The address is raw bytes here but a string in StartPairing and ClearPairedByAddress.
        /// </summary>
        Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken);
    }
}
