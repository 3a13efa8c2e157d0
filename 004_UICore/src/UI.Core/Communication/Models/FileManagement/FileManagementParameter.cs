using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    /// <summary>
    ///     Envelopes all necessary fields to a wrap a parameter to send it to a FileManagement command
    /// </summary>
    public class FileManagementParameter
    {
        /// <summary>
        ///     Enum that indicates what kind of parameter to include in the FileManagement command
        /// </summary>
        public FileManagementRequestParameter FileManagementRequestParameter { get; private set; }

        /// <summary>
        ///     Value of the FileManagement parameter
        /// </summary>
        public FileManagementParameterValue ParameterValue { get; private set; }

        /// <param name="fileManagementRequestParameter">
        ///     Enum that indicates what kind of parameter to include in the FileManagement command
        /// </param>
        /// <param name="parameterValue">Value of the FileManagement parameter</param>
        public FileManagementParameter(FileManagementRequestParameter fileManagementRequestParameter, FileManagementParameterValue parameterValue)
        {
            FileManagementRequestParameter = fileManagementRequestParameter;
            ParameterValue = parameterValue;
        }

        /// <summary>
        ///     Converts a FileManagement parameter into an array of bytes that later will be sent to the device
        /// </summary>
        /// <returns>an array of bytes that later will be sent to the device</returns>
        public byte[] ToBytes()
        {
            // The request parameter id is always written as a 2-byte short, whatever the enum's
            // underlying size.
            var idConverter = new ValueToBytesDataConverter<short>();
            var idBytes = idConverter.Convert((short)FileManagementRequestParameter);
            var valueBytes = ParameterValue.ToBytes();
            //2 for the ID, n for the valueBytes 
            var parameterBytes = new byte[valueBytes.Length + 2];
            // Copies exactly 2 bytes, so the converter must return at least 2 bytes for a short.
            System.Buffer.BlockCopy(idBytes, 0, parameterBytes, 0, 2);
            System.Buffer.BlockCopy(valueBytes, 0, parameterBytes, 2, valueBytes.Length);
            return parameterBytes;
        }
    }
}
