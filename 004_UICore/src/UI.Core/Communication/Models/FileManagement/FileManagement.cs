using System.Collections.Generic;
using System.Linq;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    /// <summary>
    /// Envelopes all necessary fields to send a FileManagement command to the device
    /// </summary>
    public class FileManagement
    {
        /// <summary>
        /// Indicates what kind of file management command will be set to the FileManagementDevice
        /// </summary>
        public FileManagementCommand FileManagementCommand { get; private set; }

        /// <summary>
        /// List of parameters necessary each FileManagement command
        /// </summary>
        public List<FileManagementParameter> FileManagementParameters { get; private set; }

        /// <param name="fileManagementCommand">Indicates what kind of file management command will be set to the FileManagementDevice</param>
        /// <param name="fileManagementParameter">List of parameters necessary each FileManagement command</param>
        public FileManagement(FileManagementCommand fileManagementCommand, params FileManagementParameter[] fileManagementParameter)
        {
            FileManagementCommand = fileManagementCommand;
            FileManagementParameters = fileManagementParameter.ToList();
        }

        /// <summary>
        ///     Merging the command and its parameters into an array of bytes
        /// </summary>
        public byte[] ToBytes()
        {
            // First pass sizes the buffer so the second pass can copy without resizing.
            var length = 0;
            var paramsBytes = new List<byte[]>();
            foreach (var parameter in FileManagementParameters)
            {
                var parameterBytes = parameter.ToBytes();
                length += parameterBytes.Length;
                paramsBytes.Add(parameterBytes);
            }
            // One extra byte holds the command ahead of the parameters. Example: parameters of 5
            // and 4 bytes give a 10-byte array. With no parameters the result is just the command
            // byte.
            var bytes = new byte[length + 1];
            // The command value must fit in one byte; the cast keeps only the low 8 bits.
            bytes[0] = (byte)FileManagementCommand;
            var offset = 1;
            // Parameters are written back to back in list order with no separators, so each one
            // must carry its own length information.
            foreach (var paramBytes in paramsBytes)
            {
                System.Buffer.BlockCopy(paramBytes, 0, bytes, offset, paramBytes.Length);
                offset += paramBytes.Length;
            }
            return bytes;
        }
    }
}
