/*
 * Defines a flag set for a file's cloud transfer status and a state enum for the cloud service, in
 * which Null, NotAuthorized and None all share zero.
 */
using System;

namespace Galvira.Util
{
    /// <summary>
    /// Cloud status.
    /// </summary>
    [Flags]
    public enum CloudFileStatus
    {
        Downloading = 1,
        Downloaded = 2,
        Uploading = 4,
        Uploaded = 8,
    }

    /// <summary>
    /// Cloud service state.
    /// </summary>
    public enum CloudState
    {
        Null = 0,
        NotAuthorized = Null,
        None = Null,
        Disposed,
        Authorized,
        Authorizing,
        FindingAllFiles,
        PushingFile,
        PullingFile,
        DeletingFile,
        FindAllFilesFailed,
    }
}
