/*
 * File operation codes stored as bytes, with values 0x00 to 0x03.
 */
namespace UI.Core.Helpers.Enums.FileManagement
{
    public enum FileManagementCommand : byte
    {
        RemoveFile = 0x00,

        UploadFile = 0x01,

        DownloadFile = 0x02,

        ListDirectory = 0x03,
    }
}
