/*
 * Wraps a file management command with the packet count and chunk size a transfer expects, and
 * optionally the file size. ToBytes passes serialization on to the wrapped FileManagement.
 * CreateUpload hands the building of upload parameters for a file path to CertificatesUtils,
 * without cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Helpers;

namespace UI.Core.Communication.Models.FileManagement
{
    public class CommandParametersInfo
    {
        public uint ExpectedDataPackets { get; private set; }
        public ushort PayloadChunkSize { get; private set; }
        public FileManagement CommandParameters { get; private set; }

        public CommandParametersInfo(uint expectedDataPackets, ushort payloadChunkSize, FileManagement commandParameters)
        {
            CommandParameters = commandParameters;
            PayloadChunkSize = payloadChunkSize;
            ExpectedDataPackets = expectedDataPackets;
        }

        public CommandParametersInfo(uint expectedDataPackets, ushort payloadChunkSize, FileManagement commandParameters, uint fileSize)
            : this(expectedDataPackets, payloadChunkSize, commandParameters)
        {
            FileSize = fileSize;
        }

        /// <summary>
        /// Stays 0 when the three-argument constructor is used.
        /// </summary>
        public uint FileSize { get; private set; }

        public byte[] ToBytes()
        {
            // A command passed in as null makes this throw NullReferenceException.
            return CommandParameters.ToBytes();
        }

        public static Task<Result<CommandParametersInfo>> CreateUpload(string filePath)
        {
            return CertificatesUtils.GenerateUploadNotificationParameters(filePath, CancellationToken.None);
        }
    }
}
