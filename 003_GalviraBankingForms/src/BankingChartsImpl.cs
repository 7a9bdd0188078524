/*
 * Resolves each chart color request against the app theme: the switch turns an AppThemeColors
 * value into a theme attribute id, BotTheme reads that attribute from the Context stored at
 * construction, and the result is repacked as a ChartColor. Every call reads that one Context, so
 * colors follow whatever theme it carries.
 */
using Android.Content;
using Galvira.BotUtil;
using Galvira.Charting;
using Galvira.AppBase;

namespace Galvira.BankingForms {
	//
	// Summary:
	// Banking Charts implementation
	// 
	public class BankingChartsImpl : BankingCharts {
		//
		// Summary:
		// Constructor
		// 
		public BankingChartsImpl(Context aContext) {
			// Kept for the object's lifetime because each GetAppThemeColor call needs it to
			// resolve theme attributes.
			m_aContext = aContext;
		}
		//
		// Summary:
		// Get host OS specific App theme color
		// 
		public override ChartColor GetAppThemeColor(AppThemeColors nColor) {
			// A value with no case below keeps 0 and is still passed to BotTheme.GetColor
			// unchanged.
			int nAttrId = 0;
			switch (nColor) {
			case AppThemeColors.Branding:
				nAttrId = Resource.Attribute.shinyColorBranding;
				break;

			case AppThemeColors.Accent:
				nAttrId = Resource.Attribute.shinyColorTextAccent;
				break;

			case AppThemeColors.AccentTint:
				// Unlike the other cases, the attribute id comes from Bot instead of this app's
				// Resource.Attribute table.
				nAttrId = Bot.AttrColorAccent;
				break;

			case AppThemeColors.Background:
				nAttrId = Resource.Attribute.shinyColorBackground;
				break;

			case AppThemeColors.BackgroundEmpty:
				nAttrId = Resource.Attribute.shinyColorBackgroundEmpty;
				break;

			case AppThemeColors.ListBackground:
				// Shares the attribute with Background, so both requests return the same color and
				// change together in the theme.
				nAttrId = Resource.Attribute.shinyColorBackground;
				break;

			case AppThemeColors.ToolbarBackground:
				nAttrId = Resource.Attribute.shinyColorBackgroundToolbar;
				break;

			case AppThemeColors.TabbarBackground:
				nAttrId = Resource.Attribute.shinyColorBackgroundTabbar;
				break;

			case AppThemeColors.MenuBackground:
				nAttrId = Resource.Attribute.shinyColorBackgroundMenu;
				break;

			case AppThemeColors.SelectedRowBackground:
				nAttrId = Resource.Attribute.shinyColorBackgroundSelected;
				break;

			case AppThemeColors.TipBackground:
				nAttrId = Resource.Attribute.shinyColorBackgroundPanel;
				break;


			case AppThemeColors.BackgroundElevation:
				nAttrId = Resource.Attribute.shinyColorBackgroundCard;
				break;

			// DividerLine and Divider read the same attribute, so they always resolve to one
			// color.
			case AppThemeColors.DividerLine:
				nAttrId = Resource.Attribute.shinyColorDivider;
				break;


			case AppThemeColors.TextPrimary:
				nAttrId = Resource.Attribute.shinyColorTextPrimary;
				break;

			case AppThemeColors.TextSecondary:
				nAttrId = Resource.Attribute.shinyColorTextSecondary;
				break;

			case AppThemeColors.TextTertiary:
				nAttrId = Resource.Attribute.shinyColorTextTertiary;
				break;

			case AppThemeColors.MinusAmountText:
				nAttrId = Resource.Attribute.shinyColorTextMinusAmount;
				break;

			case AppThemeColors.PlusAmountText:
				nAttrId = Resource.Attribute.shinyColorTextPlusAmount;
				break;

			case AppThemeColors.Divider:
				nAttrId = Resource.Attribute.shinyColorDivider;
				break;


			case AppThemeColors.Success:
				nAttrId = Resource.Attribute.shinyColorIconSuccess;
				break;

			case AppThemeColors.Information:
				nAttrId = Resource.Attribute.shinyColorIconInfo;
				break;

			case AppThemeColors.Warning:
				nAttrId = Resource.Attribute.shinyColorIconWarn;
				break;

			case AppThemeColors.Error:
				nAttrId = Resource.Attribute.shinyColorIconError;
				break;


			case AppThemeColors.InverseBackground:
				nAttrId = Resource.Attribute.shinyColorInverseBackground;
				break;

			case AppThemeColors.InverseText:
				nAttrId = Resource.Attribute.shinyColorInverseText;
				break;

			}

			var aColor = BotTheme.GetColor(m_aContext, nAttrId);
			// Alpha moves from first to last in the ChartColor arguments; a theme color with
			// A=128, R=255, G=0, B=0 becomes ChartColor(255, 0, 0, 128).
			return new ChartColor(aColor.R, aColor.G, aColor.B, aColor.A);
		}

		#region Private data
		Context m_aContext;
		#endregion
	}
}
