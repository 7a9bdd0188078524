using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using Java.IO;
using System.IO;
using Galvira.AppBase;
using Galvira.FinModel;
using Android.Util;

namespace Galvira.BankingForms {

	#region ImageLibraryImpl class

	/// <summary>
	/// Image library that chooses the density bucket from the screen and decodes bitmaps at that
	/// density.
	/// </summary>
	public class ImageLibraryImpl : ImageLibrary<Bitmap> {
		private Context m_aContext;
		private Android.Util.DisplayMetricsDensity m_nImageDensity;


		/// <summary>Initializes a new instance.</summary>
		/// <param name="sFileName">Asset file name containing one or more images; can include /assets prefix. See drawable/readme.txt.</param>
		/// <param name="aContext">App context.</param>
		public ImageLibraryImpl(string sFileName, Context aContext) : base(_CopyAssetToFile(aContext, sFileName), _GetResolutionName(aContext)) {
			/*Note: Android.Content.Res.AssetManager.OpenFd() works only for uncompressed assets,
			 * so asset must be copied to a file in the cache directory. Reference:
			 * http://developer.android.com/reference/android/content/res/AssetManager.html#openFd(java.lang.String)
			 * http://stackoverflow.com/questions/4605525/how-to-get-a-file-descriptor-from-an-uri-on-android */

			m_aContext = aContext;
			// Any resolution name other than these four leaves m_nImageDensity at 0.
			switch (ResolutionName) {
				case RES_MDPI: {
					m_nImageDensity = DisplayMetricsDensity.Medium; break;
				}
				case RES_HDPI: {
					m_nImageDensity = DisplayMetricsDensity.High; break;
				}
				case RES_XHDPI: {
					m_nImageDensity = DisplayMetricsDensity.Xhigh; break;
				}
				case RES_XXHDPI: {
					m_nImageDensity = DisplayMetricsDensity.Xxhigh; break;
				}
			}
		}


		/// <summary>Gets a new drawable from a library image by name.</summary>
		/// <param name="sImageName">Resource name as described at HasImage(). Can include sample quality prefix.</param>
		/// <returns>New drawable if found; otherwise null.</returns>
		public Drawable LoadDrawable(string sImageName) {
			Bitmap aBitmap = LoadImage(sImageName);
			if (aBitmap != null) {
				BitmapDrawable aDrawable = new BitmapDrawable(m_aContext.Resources, aBitmap);
				return aDrawable;
			}
			return null;
		}


		public override int ResolutionDPI {
			// The medium density value, 160, is passed as the baseline DPI.
			get { return GetResolutionDPI((int)DisplayMetricsDensity.Medium); }
		}


		/// <inheritdoc />
		public override Bitmap ReadImage(Stream aStream) {
			BitmapFactory.Options aOptions = new BitmapFactory.Options();

			// InDensity tells the decoder which density the image was drawn for, so Android scales
			// it to the screen; for example an XHDPI image shown on an HDPI screen is drawn at
			// three quarters of its pixel size.
			aOptions.InDensity = (int)m_nImageDensity;
			Bitmap aBitmap = BitmapFactory.DecodeStream(aStream, null, aOptions);
			return aBitmap;
		}


		// Private methods...


		private static string _CopyAssetToFile(Context aContext, string sAssetName) {
			var aDir = aContext.CacheDir;
			// The asset is written under its own name in the cache directory and overwritten on
			// each construction.
			var osFile = System.IO.Path.Combine(aDir.AbsolutePath, System.IO.Path.GetFileName(sAssetName));
			Stream aAssetStream = App.Singleton.OpenAsset(sAssetName);
			FileStream fsFile = System.IO.File.Create(osFile);

			aAssetStream.CopyTo(fsFile);
			fsFile.Close();
			aAssetStream.Close();
			return osFile;
		}


		private static string _GetResolutionName(Context aContext) {
			// Detect density independent pixels (1 pixel on MDPI devices):
			// http://developer.android.com/guide/practices/ui_guidelines/icon_design.html#size_spec
			// http://developer.android.com/guide/practices/ui_guidelines/min_max_targets.html#screen_size_density
			// http://developer.android.com/guide/practices/ui_guidelines/icon_design_action_bar.html
			// http://android-developers.blogspot.de/2011/07/new-tools-for-managing-screen-sizes.html
			// https://developer.xamarin.com/api/property/Android.Util.DisplayMetrics.DensityDpi/
			DisplayMetricsDensity nDensityDPI = aContext.Resources.DisplayMetrics.DensityDpi;
			string sResolutionName = null;

			// http://developer.android.com/training/multiscreen/screendensities.html
			// http://stackoverflow.com/questions/10403180/densities-on-android-ics-and-below-is-there-a-365-dpi

			if (nDensityDPI > DisplayMetricsDensity.Xhigh) {
				sResolutionName = ImageLibraryImpl.RES_XXHDPI;
			}
			else if (nDensityDPI > DisplayMetricsDensity.High) {
				sResolutionName = ImageLibraryImpl.RES_XHDPI;
			}
			else if (nDensityDPI > DisplayMetricsDensity.Medium) {
				sResolutionName = ImageLibraryImpl.RES_HDPI;
			}
			else if (nDensityDPI > DisplayMetricsDensity.Low) {
				sResolutionName = ImageLibraryImpl.RES_MDPI;
			}
			else if (nDensityDPI == DisplayMetricsDensity.Low) {
				sResolutionName = ImageLibraryImpl.RES_HDPI;
			}
			else {
				// Densities below Low fall back to MDPI.
				sResolutionName = ImageLibraryImpl.RES_MDPI;
			}
			return sResolutionName;
		}
	}

	#endregion
}
