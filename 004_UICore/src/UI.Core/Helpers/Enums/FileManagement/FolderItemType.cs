/*
 * Attribute bits without [Flags]; LongFileName 0x0F equals ReadOnly | Hidden | System | VolumeId,
 * not a bit of its own.
 */
namespace UI.Core.Helpers.Enums.FileManagement
{
    public enum FolderItemType
    {
        ReadOnly = 0x01,

        Hidden = 0x02,

        System = 0x04,

        VolumeId = 0x08,

        Directory = 0x10,

        Archive = 0x20,

        LongFileName = 0x0F
    }
}
