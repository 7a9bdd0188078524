using System;
using System.ComponentModel;

namespace Galvira.Util
{
    /// <summary>
    /// Interface to cloud data service.
    /// </summary>
    public interface ICloudService : IDisposable
    {
        /// <summary>
        /// Raised when service state changed.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Raised when FindAllFiles completed.
        /// </summary>
        event EventHandler<CloudFindAllFilesAsyncCompletedEventArgs> FindAllFilesCompleted;

        /// <summary>
        /// Raised when PullFile completed.
        /// </summary>
        event AsyncCompletedEventHandler PullFileCompleted;

        /// <summary>
        /// Raised when PushFile completed.
        /// </summary>
        event EventHandler<CloudPushFileAsyncCompletedEventArgs> PushFileCompleted;

        /// <summary>
        /// Raised when DeleteFile completed.
        /// </summary>
        event AsyncCompletedEventHandler DeleteFileCompleted;

        /// <summary>
        /// Raised when files on the server changed unexpectedly.
        /// </summary>
        event EventHandler<CloudFilesChangedEventArgs> CloudFilesChanged;

        /// <summary>
        /// Service name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Current service state.
        /// </summary>
        CloudState State { get; }

        /// <summary>
        /// Current error text, suitable for display.
        /// </summary>
        string ErrorText { get; }

        /// <summary>
        /// True if the service supports deleting files.
        /// </summary>
        bool SupportsDeleteFile { get; }

        /// <summary>
        /// Get the list of all available file names.
        /// </summary>
        bool FindAllFiles();

        /// <summary>
        /// Upload a local file to the server.
        /// </summary>
        void PushFile(string sLocalFilePath);

        /// <summary>
        /// Download a server file to local storage.
        /// </summary>
        void PullFile(string sLocalFilePath);

        /// <summary>
        /// Delete a server file.
        /// </summary>
        void DeleteFile(string sLocalFilePath);

        /// <summary>
        /// Cancel async operation.
        /// </summary>
        void Cancel();
    }
}
