/*
 * Binds mandate fields into rows of the generic model-object list adapter, using the
 * viewmandates_listitem layout. The FillViewExtras override writes the name of the mandate's last
 * account and its last amount. The amount is bold for emphasized mandates and colored with IsGhost
 * passed to GetColor.
 */
using System;
using Android.Content;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BotUtil;
using Galvira.Forms;
using Android.Runtime;
using AndroidWidget = Android.Widget;
using AndroidRM = Android.Resource;
using AndroidGraphics = Android.Graphics;
using Android.Graphics;
using Android.Views;
namespace Galvira.BankingForms
    {
	public class ViewMandatesListAdapter : ModelObjectListAdapter
		{
		public ViewMandatesListAdapter () : base (Resource.Layout.viewmandates_listitem, 0) 
			{
			}

		protected override void FillViewExtras (View aView, ModelObject aMob)
			{
			// A null object leaves both text fields cleared. Any object that is not a Mandate
			// fails this cast.
			Mandate aMandate = (Mandate) aMob;

			AndroidWidget.TextView aTextAcctTextView = aView.FindViewById <AndroidWidget.TextView> 
																	(Resource.Id.viewmandate_acct);

			if (aTextAcctTextView != null)
				{
				Acct aLastAcct = (aMandate != null) ? aMandate.LastAcct : null;
				if (aLastAcct != null)
				    aTextAcctTextView.Text = aLastAcct.AcctName;
				else
				    aTextAcctTextView.Text = null;
				}

			AndroidWidget.TextView aTextAmountTextView = aView.FindViewById <AndroidWidget.TextView> 
																	(Resource.Id.viewmandate_amount);
			if (aTextAmountTextView != null)
				{
				if (aMandate != null)
					{
					aTextAmountTextView.Text = Model.FormatAmount (aMandate.LastAmount, 
																	aMandate.CurrencyDecimals);
					// Both branches set the typeface, so the amount's style depends only on
					// IsEmphasized.
					if (aMandate.IsEmphasized)
						aTextAmountTextView.SetTypeface (AndroidGraphics.Typeface.Default, 
													AndroidGraphics.TypefaceStyle.Bold);
					else
						aTextAmountTextView.SetTypeface (AndroidGraphics.Typeface.Default, 
													AndroidGraphics.TypefaceStyle.Normal);
	
					// IsGhost is passed as the third GetColor argument, where the other list
					// adapters pass false.
					AndroidGraphics.Color tColor = BotTheme.GetColor (aView.Context, 
											Resource.Attribute.shinyColorTextPrimary, aMandate.IsGhost);
					aTextAmountTextView.SetTextColor (tColor);
					}
				else
					{
					aTextAmountTextView.Text = null;
					}
				}
			}
	    }
    }
