namespace Jalterex.Firmware.Conventions
{
    /// <summary>
    /// Used to indicate outcome of <c>FirmwareManager</c> method that has side effects on device.
    /// Instance of this class can be used to determine a cause of <c>FirmwareUpdateException</c>
    /// when corresponding <c>FirmwareManager</c> method throws <c>FirmwareUpdateException</c>.
    /// </summary>
    public class FirmwareUpdateResult
    {
        /// <summary>
        /// Set only by the constructor, so a result cannot change once created.
        /// </summary>
        public FirmwareUpdateResultType FirmwareUpdateResultType { get; private set; }

        /// <summary>
        /// Optional detail behind the result type; null when none was given, as with Ok().
        /// </summary>
        public object InternalResult { get; private set; }

        public FirmwareUpdateResult(FirmwareUpdateResultType firmwareUpdateResultType, object internalResult = null)
        {
            FirmwareUpdateResultType = firmwareUpdateResultType;
            InternalResult = internalResult;
        }

        public static FirmwareUpdateResult Ok()
        {
            return new FirmwareUpdateResult(FirmwareUpdateResultType.Ok);
        }
    }
}
