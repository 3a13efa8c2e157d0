namespace UI.Core.Helpers.Enums.AdvancedCommand
{
    /// <summary>
    /// Sub-codes carried in advanced payloads
    /// </summary>
    public static class AdvancedTypes
    {
        /// <summary>
        /// First byte of a FileFolderDataAckNack request while reading a file
        /// </summary>
        public enum ReadGet : byte
        {
            /// <summary>
            /// Send the chunk whose number follows (i32) again
            /// </summary>
            OpenFile = 0x02
        }
    }
}
