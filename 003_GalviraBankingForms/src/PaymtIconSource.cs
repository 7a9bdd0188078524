/*
 * Provides payment-type icons from a shared image library through the TintedIconSource base,
 * adding a status overlay chosen by the overlay bits of the icon value. The library is loaded once
 * into a static field and shared by every instance.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	//=========================================================================
	// class PaymtIconSource
	//

	public class PaymtIconSource : TintedIconSource
	{
		public PaymtIconSource(Context aContext) : base(aContext, _GetImageLibrary(aContext))
		{
		}

		/// <summary>
		/// PaymtIcon.Null, or a base name the library cannot resolve, gives null. Otherwise the
		/// overlay bits select a status decoration. Any other overlay value returns the plain icon.
		/// </summary>
		public Drawable GetPaymtIcon(Context aContext, PaymtIcon nPaymtIcon)
		{
			Drawable aIcon = null;

			if (nPaymtIcon != PaymtIcon.Null)
			{
				string sBaseIconName = PaymtIconName.GetPaymtBaseIconName(nPaymtIcon);
				aIcon = GetIcon(sBaseIconName);
			}

			Drawable aResult = null;

			if (aIcon != null)
			{
				switch (nPaymtIcon & PaymtIcon.OverlayMask)
				{
					case PaymtIcon.OverlayWarn:
						aResult = BotStatusIcon.CreateOverlayWarnDrawable(aContext, aIcon);
						break;

					case PaymtIcon.OverlaySync:
						aResult = BotStatusIcon.CreateOverlaySyncDrawable(aContext, aIcon);
						break;

					case PaymtIcon.OverlaySuccess:
						aResult = BotStatusIcon.CreateOverlaySuccessDrawable(aContext, aIcon);
						break;

					case PaymtIcon.OverlayCancel:
						aResult = BotStatusIcon.CreateOverlayCancelDrawable(aContext, aIcon);
						break;

					default:
						aResult = aIcon;
						break;
				}
			}

			return aResult;
		}

		/// <summary>
		/// The library is created on the first call using that caller's context, and later calls
		/// reuse it.
		/// </summary>
		private static ImageLibraryImpl _GetImageLibrary(Context aContext)
		{
			if (g_aIconLibrary == null)
			{
				g_aIconLibrary = new ImageLibraryImpl(@"BankingPaymtImages.bin", aContext);
			}
			return g_aIconLibrary;
		}

		private static ImageLibraryImpl g_aIconLibrary;
	}
}
