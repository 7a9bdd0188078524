/*
 * Holds the state of an amount field that is edited through a calculator pad: an unsigned Amount,
 * a Debit flag that gives its sign, and display settings such as the currency symbol, a balance,
 * decimals, a large-font flag and a hint. A setter acts only when the new value differs from the
 * old one. It then raises its own change event through a virtual On...Changed method, so a derived
 * class can refresh its widgets. Setters that affect validity also ask the form to revalidate.
 * GetText and SetText move the amount into and out of the form's text value, and Validate checks
 * it with FormAmount.
 */
using System;
using Android.Widget;


namespace Galvira.Forms {

	public abstract class FormCalcPadComponent:FormComponentImpl {
		public FormCalcPadComponent(FormPanelImpl aPanel)
			: base(aPanel) {
		}

		/// <summary>
		/// Index 0 is the debit text and index 1 the credit text, the same order in which the
		/// derived class reads spinner position 0 as debit.
		/// </summary>
		public static string[] GetDebitCreditStrings(FormPanelImpl aPanel) {
			return new string[] { Galvira.Util.Txt.Get("FormCalcPadComponent_Debit"), Galvira.Util.Txt.Get("FormCalcPadComponent_Credit") };
		}

		private decimal m_nAmount;
		private bool m_fDebit;
		private string m_sCurrencySymbol;
		/// <summary>
		/// The default of 2 decimals also acts as the floor for MaxDecimals.
		/// </summary>
		private int m_nDecimals = 2;
		private bool m_fNonZero = false;
		private string m_sBalance;

		public event EventHandler DebitChanged;
		public event EventHandler AmountChanged;
		public event EventHandler CurrencySymbolChanged;
		public event EventHandler NonZeroChanged;
		public event EventHandler BalanceChanged;
		public event EventHandler DecimalsChanged;



		public bool Debit {
			get { return m_fDebit; }
			set {
				if (value != m_fDebit) {
					m_fDebit = value;

					OnDebitChanged();

					this.Form.FormRevalidateComponents();
				}
			}
		}

		public decimal Amount {
			get { return m_nAmount; }
			set {
				if (value != m_nAmount) {
					m_nAmount = value;

					OnAmountChanged();

					this.Form.FormRevalidateComponents();
				}
			}
		}

		public string CurrencySymbol {
			get { return m_sCurrencySymbol; }
			set {
				if (value != m_sCurrencySymbol) {
					m_sCurrencySymbol = value;

					OnCurrencySymbolChanged();
				}
			}
		}

		public bool NonZero {
			get { return m_fNonZero; }
			set {
				if (value != m_fNonZero) {
					m_fNonZero = value;

					OnNonZeroChanged();

					this.Form.FormRevalidateComponents();
				}
			}
		}

		public string Balance {
			get { return m_sBalance; }
			set {
				if (value != m_sBalance) {
					m_sBalance = value;

					OnBalanceChanged();
				}
			}
		}

		public int Decimals {
			get { return m_nDecimals; }
			set {
				if (value != m_nDecimals) {
					m_nDecimals = value;

					OnDecimalsChanged();

					this.Form.FormRevalidateComponents();
				}
			}
		}

		private int m_nMaxDecimals;
		private string[] m_vsPrefixChoices;
		private string m_sPrefixChoice;
		private bool m_fBig;
		private string m_sPreHintText;

		public event EventHandler PrefixChoiceChanged;

		/// <summary>
		/// The signed amount: negative when Debit is set.
		/// </summary>
		public decimal Value {
			get { return m_fDebit ? -m_nAmount : m_nAmount; }
			set {
				// Example: Value = -5 sets Debit true and Amount 5, and reading Value back gives
				// -5. Value = 0 clears Debit. Each of the two setters may revalidate the form on
				// its own.
				Debit = value < 0;
				Amount = Math.Abs(value);
			}
		}

		/// <summary>
		/// The decimals always shown (Decimals).
		/// </summary>
		public int MinDecimals {
			get { return Decimals; }
			set { Decimals = value; }
		}

		/// <summary>
		/// The most decimals accepted; never fewer than MinDecimals.
		/// </summary>
		public int MaxDecimals {
			// With the field unset (0) and Decimals 2, MaxDecimals reads 2. Setting it to 4 makes
			// it read 4, but setting it to 1 still reads 2.
			get { return Math.Max(m_nMaxDecimals, m_nDecimals); }
			set {
				if (value != m_nMaxDecimals) {
					m_nMaxDecimals = value;
					this.Form.FormRevalidateComponents();
				}
			}
		}

		/// <summary>
		/// The choices offered in front of the amount (e.g. currency codes); PrefixChoice is the
		/// chosen one and is shown as the currency symbol.
		/// </summary>
		public string[] PrefixChoices {
			get { return m_vsPrefixChoices; }
			set { m_vsPrefixChoices = value; }
		}

		public string PrefixChoice {
			get { return m_sPrefixChoice; }
			set {
				if (value != m_sPrefixChoice) {
					m_sPrefixChoice = value;
					// The choice is copied into CurrencySymbol, so the symbol change event fires
					// before PrefixChoiceChanged.
					CurrencySymbol = value;
					if (PrefixChoiceChanged != null)
						PrefixChoiceChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The amount is shown in a large font.
		/// </summary>
		public bool Big {
			get { return m_fBig; }
			set {
				if (value != m_fBig) {
					m_fBig = value;
					// Raises the amount event so that listeners redraw the amount in the new size,
					// even though the amount itself is unchanged.
					OnAmountChanged();
				}
			}
		}

		/// <summary>
		/// A hint shown before the amount.
		/// </summary>
		public string PreHintText {
			get { return m_sPreHintText; }
			set {
				if (value != m_sPreHintText) {
					m_sPreHintText = value;
					// Like Big, this reuses the amount event so the label is rebuilt with the new
					// hint.
					OnAmountChanged();
				}
			}
		}

		internal decimal ParseAmount(string sAmount) {
			// A null text yields -1, which SetText stores as 0.
			if (sAmount == null)
				return -1;

			return FormAmount.Evaluate(sAmount);
		}

		internal string FormatAmount(decimal nAmount) {
			// Shows at least Decimals places and at most MaxDecimals places. Example: with
			// Decimals 2, MaxDecimals 4 and an amount for which DecimalPlaces returns 3, the
			// format uses max(2, min(3, 4)) = 3 places.
			return FormAmount.FormatAmount(nAmount, Math.Max(m_nDecimals, Math.Min(FormAmount.DecimalPlaces(nAmount), MaxDecimals)));
		}

		protected sealed override string GetText() {
			decimal nAmount = this.Amount;
			// A zero amount counts as entered only when the field is mandatory and zero is
			// allowed. In every other case, zero, like any amount not above zero, gives null and
			// the field reads as empty.
			if (nAmount > 0 || nAmount == 0 && this.Mandatory && !m_fNonZero)
				return FormatAmount(nAmount);
			else
				return null;
		}

		protected sealed override void SetText(string sText) {
			decimal nAmount = ParseAmount(sText);
			// Negative results, including the -1 that null text produces, are stored as 0.
			this.Amount = nAmount < 0 ? 0 : nAmount;
		}

		public override bool Validate() {
			string sText = GetText();
			// An empty field is left to the base checks alone.
			if (string.IsNullOrEmpty(sText))
				return base.Validate();

			// ValidateAmount receives the unsigned amount, so the Debit sign plays no part in this
			// check.
			string sError = FormAmount.ValidateAmount(m_nAmount, m_fNonZero, MaxDecimals);
			if (sError != null) {
				this.ErrorText = sError;
				return false;
			}
			return base.Validate();
		}

		/// <summary>
		/// Derived classes override these hooks to update their widgets. An override that does not
		/// call the base stops the public event from firing.
		/// </summary>
		protected virtual void OnDebitChanged() {
			if (this.DebitChanged != null)
				DebitChanged(this, EventArgs.Empty);
		}

		protected virtual void OnAmountChanged() {
			if (this.AmountChanged != null)
				AmountChanged(this, EventArgs.Empty);
		}

		protected virtual void OnCurrencySymbolChanged() {
			if (this.CurrencySymbolChanged != null)
				CurrencySymbolChanged(this, EventArgs.Empty);
		}

		protected virtual void OnNonZeroChanged() {
			if (this.NonZeroChanged != null)
				NonZeroChanged(this, EventArgs.Empty);
		}

		protected virtual void OnBalanceChanged() {
			if (this.BalanceChanged != null)
				BalanceChanged(this, EventArgs.Empty);
		}
		protected virtual void OnDecimalsChanged() {
			if (this.DecimalsChanged != null)
				DecimalsChanged(this, EventArgs.Empty);
		}

	}

}
