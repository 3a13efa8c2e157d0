/*
 * Holds progress payloads for file management events. These are chunk and file counters for
 * certificate uploads, a file counter for downloads, a chunk counter for captures, and the path of
 * a file being deleted. Every value is set once in its constructor and can't change afterward,
 * because all setters are private.
 */
using System;

namespace UI.Core.Communication.Events
{
    #region Certificates uploading

    /// <summary>
    /// The pair reads as a current position over a total, such as 3 of 10, and the constructor
    /// doesn't check that the current value lies within the total.
    /// </summary>
    public class CertificatesUploadingChunkEventArgs : EventArgs
    {
        public int CurrentChunk { get; private set; }
        public int TotalChunks { get; private set; }
        public CertificatesUploadingChunkEventArgs(int currentChunk, int totalChunks)
        {
            CurrentChunk = currentChunk;
            TotalChunks = totalChunks;
        }
    }

    public class CertificatesUploadingFileEventArgs : EventArgs
    {
        public int CurrentFile { get; private set; }
        public int TotalFiles { get; private set; }
        public CertificatesUploadingFileEventArgs(int currentFile, int totalFiles)
        {
            // The assignment order differs from the parameter order but has no effect, because
            // each property takes its matching argument.
            TotalFiles = totalFiles;
            CurrentFile = currentFile;
        }
    }

    #endregion Certificates uploading

    public class DownloadFileEventArgs : EventArgs
    {
        public int CurrentFile { get; private set; }
        public int TotalFiles { get; private set; }
        public DownloadFileEventArgs(int currentFile, int totalFiles)
        {
            CurrentFile = currentFile;
            TotalFiles = totalFiles;
        }
    }

    public class CaptureChunkEventArgs : EventArgs
    {
        public int CurrentChunk { get; private set; }
        public int TotalChunks { get; private set; }
        public CaptureChunkEventArgs(int currentChunk, int totalChunks)
        {
            CurrentChunk = currentChunk;
            TotalChunks = totalChunks;
        }
    }

    public class DeleteFileEventArgs : EventArgs
    {
        public string CurrentFilePath { get; private set; }

        public DeleteFileEventArgs(string currentFilePath)
        {
            CurrentFilePath = currentFilePath;
        }
    }
}
