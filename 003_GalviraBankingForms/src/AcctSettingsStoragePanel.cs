using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Settings / Storage (Acct) tab for an <see cref="Acct"/> object.</summary>
	public sealed class AcctSettingsStoragePanel : BankingPanelImpl
	{
		/// <summary>
		/// Initialize a new instance of AcctSettingsStoragePanel.</summary>
		/// <param name="aModel">
		/// Data Model in which this panel is displayed.</param>
		public AcctSettingsStoragePanel (Model aModel) : base(aModel)
		{
			this.FormIconName = ICONNAME_PREFSSTORAGE;
			this.FormTitle = Txt.Get("AcctSettingsStoragePanel_TabTitle");
		}

		/// <inheritdoc />
		protected override void OnFormCreate ()
		{
			// "Clean-up Storage"
			AddHeader(Txt.Get("AcctSettingsStoragePanel_Header"));

			// "Online Banking accounts usually hold transactions for a period of time, if not forever. Select here when transactions can be deleted."
			AddSmallText(Txt.Get("AcctSettingsStoragePanel_Info"));

			m_aStorageSeekBarComp = AddSeekBarComponent(null);

			m_aStorageSeekBarComp.SetRange(STORAGEPERIOD_MINIMUM, STORAGEPERIOD_MAXIMUM);
			m_aStorageSeekBarComp.Increment = STORAGEPERIOD_INCREMENT;
			((FormComponent) m_aStorageSeekBarComp).Name = Txt.Get("AcctSettingsStoragePanel_SeekBarName");

			// Value changed event.
			m_aStorageSeekBarComp.ValueChanged += (a, e) =>
				{
				_UpdateStorageDays(m_aStorageSeekBarComp.Value);
				};

			// Storage period info text.
			m_aStorageTextView = AddStaticComponent(null, string.Empty);
		}

		/// <inheritdoc />
		protected override void OnFormFillIn (object aObject)
		{
			Acct aAcct = (Acct) aObject;

			m_aStorageSeekBarComp.Value = aAcct.StoragePeriod;
			_UpdateStorageDays(aAcct.StoragePeriod);
		}

		/// <inheritdoc />
		protected override void OnFormReadOut (object aObject)
		{
			Acct aAcct = (Acct) aObject;

			aAcct.BeginUpdate();

			int nDays = m_aStorageSeekBarComp.Value;

			// The range is 15 to 3660 days. The top value is saved as Int32.MaxValue, meaning keep
			// forever. For example, the slider at 3660 stores Int32.MaxValue, not 3660.
			if (nDays < STORAGEPERIOD_MINIMUM)
				nDays = STORAGEPERIOD_MINIMUM;
			else if (nDays >= STORAGEPERIOD_MAXIMUM)
				nDays = Int32.MaxValue;  // Always

			aAcct.StoragePeriod = nDays;

			aAcct.EndUpdate();
		}

		/// <summary>
		/// Update days label.</summary>
		private void _UpdateStorageDays (int nDays)
		{
			// On startup restore
			if (nDays < STORAGEPERIOD_MINIMUM)
				nDays = STORAGEPERIOD_MINIMUM;

			// Int32.MaxValue also lands here. Below the top, 30 days shows the date 30 days before
			// today as the cutoff.
			if (nDays >= STORAGEPERIOD_MAXIMUM)
				{
				// "Keep transactions forever"
				m_aStorageTextView.Text = Txt.Get("AcctSettingsStoragePanel_Unlimited");
				}
			else
				{
				// "Transactions older than %1 days from %2 will be deleted."
				m_aStorageTextView.Text = Txt.Format("AcctSettingsStoragePanel_Days",
					nDays, DateTime.Today.AddDays(-nDays));
				}
		}

		private FormSeekBarComponent m_aStorageSeekBarComp;
		private FormComponent m_aStorageTextView;

		/// <summary>
		/// The slider moves in 30-day steps from 15 to 3660. Reaching the maximum means unlimited
		/// storage.
		/// </summary>
		private const int STORAGEPERIOD_MINIMUM = 15;
		private const int STORAGEPERIOD_MAXIMUM = 3660;
		private const int STORAGEPERIOD_INCREMENT = 30;
	}
}
