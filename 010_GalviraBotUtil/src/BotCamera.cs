/*
 * Starts the device's camera app to capture a photo into a provided file, then reads that file
 * back. StartTakePicture must run first, because it stores the file URI that both Load methods
 * read. Those methods return null until then or on any read error. The caller's activity receives
 * the capture result under the given request code and then calls a Load method.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;

namespace Galvira.BotUtil
{
/// <summary>
/// Helper for taking photo using native device camera
/// </summary>
public class BotCamera
	{
	#region Construction
	public BotCamera(Activity aParentActivity)
		{
		m_aActivity = aParentActivity;
		}
	#endregion

	#region Methods

	public bool StartTakePicture(int nRequestCode)
		{
		Permission nPermission = AndroidX.Core.Content.ContextCompat.CheckSelfPermission(m_aActivity, Android.Manifest.Permission.Camera);
		// Returns false without asking for the permission; requesting it is up to the caller.
		if (nPermission != Permission.Granted)
			{
			return(false);
			}

		m_aTempUri = Bot.PrepareProvideFile(m_aActivity, "temp", "camera.jpg", out string sFilename);
		// A null URI means no file could be prepared, so no camera app is started.
		if (m_aTempUri == null)
			{
			return(false);
			}

		Intent aIntent = new Intent(MediaStore.ActionImageCapture);
		aIntent.PutExtra(MediaStore.ExtraOutput, (IParcelable)m_aTempUri);
		aIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

		System.Collections.Generic.IList<ResolveInfo> vInfos = m_aActivity.PackageManager.QueryIntentActivities(aIntent, PackageInfoFlags.MatchDefaultOnly);
		// Every app that can handle the capture intent gets read and write access, because
		// whichever app runs must write the photo into this URI.
		foreach (ResolveInfo aInfo in vInfos)
			{
			string sPackageName = aInfo.ActivityInfo.PackageName;
			m_aActivity.GrantUriPermission(sPackageName, m_aTempUri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
			}

		if (aIntent.ResolveActivity(m_aActivity.PackageManager) != null)
			{
			m_aActivity.StartActivityForResult(aIntent, nRequestCode);
			return(true);
			}
		else
			{
			return(false);
			}
		}

	public Bitmap LoadAsBitmap()
		{
		Bitmap aBitmap = null;

		try
			{
			if (m_aTempUri != null)
				{
				using Stream aStream = m_aActivity.ContentResolver.OpenInputStream(m_aTempUri);
				// DecodeStream returns null for data it cannot decode, which the caller sees the
				// same way as a missing file.
				aBitmap = BitmapFactory.DecodeStream(aStream);
				}
			}
		catch
			{
			}

		return(aBitmap);
		}

	public byte[] LoadAsByteArray()
		{
		byte[] vImageBytes = null;

		try
			{
			if (m_aTempUri != null)
				{
				// Copies the whole file into memory; any exception leaves the result null.
				MemoryStream aBufferStream = new MemoryStream();
				using (Stream aStream = m_aActivity.ContentResolver.OpenInputStream(m_aTempUri))
					{
					aStream.CopyTo(aBufferStream);
					}

				vImageBytes = aBufferStream.ToArray();
				}
			}
		catch
			{
			}

		return(vImageBytes);
		}
	#endregion

	#region Data

	Activity				m_aActivity;
	Android.Net.Uri			m_aTempUri;

	#endregion
	}
}
