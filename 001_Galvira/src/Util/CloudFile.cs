using System;
using System.ComponentModel;

namespace Galvira.Util
{
	/// <summary>
	/// A file as the cloud service lists it.
	/// </summary>
	public class CloudFile
	{
		public string FileName;
		public int FileSize;
		public DateTime Modified;
		public string RevisionID;
	}

	/// <summary>
	/// Result of ICloudService.FindAllFiles; without a completed event (aEventArgs null) the
	/// search succeeded.
	/// </summary>
	public class CloudFindAllFilesAsyncCompletedEventArgs : AsyncCompletedEventArgs
	{
		public CloudFindAllFilesAsyncCompletedEventArgs(CloudFile[] vFiles, AsyncCompletedEventArgs aEventArgs = null)
			: base(aEventArgs?.Error, aEventArgs != null && aEventArgs.Cancelled, aEventArgs?.UserState)
		{
			Files = vFiles;
		}

		public CloudFile[] Files { get; private set; }
	}

	/// <summary>
	/// Result of ICloudService.PushFile: the uploaded file, or null on failure.
	/// </summary>
	public class CloudPushFileAsyncCompletedEventArgs : AsyncCompletedEventArgs
	{
		public CloudPushFileAsyncCompletedEventArgs(CloudFile aCloudFile, AsyncCompletedEventArgs aEventArgs = null)
			: base(aEventArgs?.Error, aEventArgs != null && aEventArgs.Cancelled, aEventArgs?.UserState)
		{
			CloudFile = aCloudFile;
		}

		public CloudFile CloudFile { get; private set; }
	}

	/// <summary>
	/// The files on the server changed unexpectedly.
	/// </summary>
	public class CloudFilesChangedEventArgs : EventArgs
	{
		public CloudFilesChangedEventArgs(CloudFile[] vFiles)
		{
			Files = vFiles;
		}

		public CloudFile[] Files { get; private set; }
	}
}
