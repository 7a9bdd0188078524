/*
 * Holds the bank chosen in a bank search and raises BankInfoChanged each time a different value is
 * assigned; assigning the current value again raises nothing.
 */
using System;

using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public class BankSearchObject
	{
		#region Events

		public	event EventHandler						BankInfoChanged;

		#endregion

		#region Private Properties

		private SepaBankInfo	m_aBankInfo;

		#endregion

		#region BankSearchObject implementation
		
		public SepaBankInfo BankInfo
		{
			get
			{
				return m_aBankInfo;
			}
			set
			{
				if (value != m_aBankInfo)
				{
					m_aBankInfo = value;
					OnBankInfoChanged(EventArgs.Empty);
				}
			}
		}
		
		protected virtual void OnBankInfoChanged(EventArgs e)
		{
			BankInfoChanged?.Invoke(this, e);
		}

		#endregion
	}
}
