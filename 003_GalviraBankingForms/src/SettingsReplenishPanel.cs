/*
 * Settings panel for automatic replenishment: the user picks one of five periods or off, plus a
 * business-hours-only option, and sees the replenish account count and the upcoming launch times.
 * OnFormCreate builds the components, OnFormFillIn loads them from the static ReplenishTasks
 * settings and the Model, and OnFormReadOut writes the choice back and activates or deactivates
 * the tasks. The selector index doubles as the ReplenishInterval value, with -1 meaning off.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using System.Text;
using Galvira.Forms;
using Galvira.BankingReplenish;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class SettingsReplenishPanel : BankingPanelImpl
	{
		public SettingsReplenishPanel( Model aModel )
			: base( aModel )
		{
			this.FormIconName	= ICONNAME_PREFSREPLENISH;
			this.FormTitle		= Txt.Get( "SettingsReplenishPanel_Title" );
		}

		private FormSelectorComponent	m_aReplenishPeriodSelector;
		private FormCheckBoxComponent	m_aBusinessHoursCheckBox;

		private FormStaticComponent		m_aInfoSmallText;
		private FormButtonComponent		m_aAcctListButton;

		private FormComponent			m_aTimelineSmallText;

		protected override void OnFormCreate()
		{
			base.AddSmallText( Txt.Get( "SettingsReplenishPanel_BodyText" ) );

			m_aReplenishPeriodSelector = base.AddSelectorComponent( null );
			m_aReplenishPeriodSelector.NullChoiceText = Txt.Get( "SettingsReplenishPanel_Period_Off" );
			m_aReplenishPeriodSelector.SetStrings( g_vsPeriodDescriptions );
			m_aReplenishPeriodSelector.SelectedIndexChanged += this.ReplenishPeriodSelector_SelectedIndexChanged;

			m_aBusinessHoursCheckBox = base.AddCheckBoxComponent( null, Txt.Get( "SettingsReplenishPanel_BusinessHoursCheckBox" ) );
			// Only the selector change handler enables this, once a period is selected; ReadOut
			// ignores the box while it is disabled.
			m_aBusinessHoursCheckBox.Enabled = false;	// no option if off

			base.AddHeader( Txt.Get( "SettingsReplenishPanel_InfoHeader" ) );
			m_aInfoSmallText	= base.AddStaticComponent( null, string.Empty );
			m_aInfoSmallText.TextSize	= FormTextSize.Small;
			m_aAcctListButton	= base.AddButtonComponent( null, Txt.Get( "SettingsReplenishPanel_AcctListButton" ) );
			m_aAcctListButton.Click	   += this.AcctListButton_Click;

			base.AddHeader( Txt.Get( "SettingsReplenishPanel_TimelineLabel" ) );
			m_aTimelineSmallText= base.AddSmallText( string.Empty );
		}

		protected override void OnFormFillIn( Object aObject )
		{
			if( ReplenishTasks.IsActive( Model ) )
			{
				ReplenishInterval nIntv	= ReplenishTasks.GetInterval( ReplenishTasks.IntervalSeconds );
				// The interval enum is used directly as the selector index, so its order must
				// match g_vsPeriodDescriptions.
				m_aReplenishPeriodSelector.SelectedIndex	= (int)nIntv;
			}
			else
				m_aReplenishPeriodSelector.SelectedIndex	= -1;	// deactivated
			m_aBusinessHoursCheckBox.Checked	= ReplenishTasks.BusinessHoursOnly;

			// acct list
			Acct[] vSrcAccts	= Model.GetReplenishAccts();
			// A null array counts as zero accounts.
			int nSrcAccts				= vSrcAccts == null ? 0 : vSrcAccts.Length;
			// Zero shows a warning icon; more than one uses the count, e.g. three accounts format
			// the text with 3.
			if( nSrcAccts == 0 )
			{
				m_aInfoSmallText.IconName	= "status_warn";
				m_aInfoSmallText.Text		= Txt.Get( "SettingsReplenishPanel_InfoNoReplenishAccts" );
			}
			else if( nSrcAccts == 1 )
			{
				m_aInfoSmallText.IconName	= null;
				m_aInfoSmallText.Text		= Txt.Get( "SettingsReplenishPanel_InfoOneReplenishAcct" );
			}
			else
			{
				m_aInfoSmallText.IconName	= null;
				m_aInfoSmallText.Text		= Txt.Format( "SettingsReplenishPanel_InfoManyReplenishAccts", nSrcAccts );
			}

			// next launch timeline
			DateTime[] vdtTimeline	= ReplenishTasks.GetTimeline( Model );
			if( vdtTimeline == null || vdtTimeline.Length == 0 )
				m_aTimelineSmallText.Label	= Txt.Get( "SettingsReplenishPanel_NoTimeline" );
			else
			{
				StringBuilder sb	= new StringBuilder();
				foreach( DateTime dt in vdtTimeline )
					sb.AppendLine( Model.FormatDateTime( dt ) );
				m_aTimelineSmallText.Label	= sb.ToString();
			}
		}

		protected override void OnFormReadOut( Object aObject )
		{
			int nSelected	= m_aReplenishPeriodSelector.SelectedIndex;
			// Example: index 2 casts to ReplenishInterval 2, its seconds are stored, then tasks
			// activate; -1 only deactivates and leaves the stored interval.
			if( nSelected >= 0 )
			{
				// activate or reactivate
				ReplenishTasks.IntervalSeconds	= ReplenishTasks.GetSeconds( (ReplenishInterval)nSelected );
				ReplenishTasks.Activate( Model, true );
			}
			else
			{
				// deactivate
				ReplenishTasks.Activate( Model, false );
			}

			// While no period is chosen the box is disabled, so the stored business-hours flag is
			// kept.
			if( m_aBusinessHoursCheckBox.Enabled )
				ReplenishTasks.BusinessHoursOnly	= m_aBusinessHoursCheckBox.Checked;
		}

		void ReplenishPeriodSelector_SelectedIndexChanged( object sender, EventArgs e )
		{
			m_aBusinessHoursCheckBox.Enabled	= m_aReplenishPeriodSelector.SelectedIndex >= 0;
		}

		private void AcctListButton_Click( object sender, EventArgs e )
		{
			// Reads the current selections out before switching to the account editor.
			FormReadOut( false ); // read in-progress changes
			ShowEditAccts();
		}

		/// <summary>
		/// Built once at class load; entry order defines selector indexes 0 to 4.
		/// </summary>
		private static string[] g_vsPeriodDescriptions	= new string[]
		{
			Txt.Get( "SettingsReplenishPanel_Period_30Min" ),
			Txt.Get( "SettingsReplenishPanel_Period_60Min" ),
			Txt.Get( "SettingsReplenishPanel_Period_120Min" ),
			Txt.Get( "SettingsReplenishPanel_Period_180Min" ),
			Txt.Get( "SettingsReplenishPanel_Period_240Min" ),
		};
	}
}
