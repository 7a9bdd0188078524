/*
 * Builds an invoice editing form, copies an Invoice into its components and writes the edited
 * values back in OnFormReadOut. OnFormCreate assigns every component field, so the fill-in,
 * read-out and callback code all depend on it having run first. The dunning section is built only
 * for receivable invoices; for other types its fields stay null, which is why later code tests
 * them before use. Every change to dates, amounts, currency or dunning inputs funnels into
 * _UpdateDunning. That method stores the dunning charge and interest in two fields and then calls
 * _UpdateAmountOpen, which shows the remaining amount as the paid pad's balance text.
 */
using System;

using Galvira.Forms;

using Galvira.FinModel;

namespace Galvira.BankingForms {
	public sealed class InvoicePanel : BankingPanelImpl {

		// ------------------- INITIALIZATION -------------------

		internal InvoicePanel(Model aModel,
			InvoiceType nInvoiceType) : base(aModel) {

			// Read by OnFormCreate to decide whether the dunning section is built.
			m_nInvoiceType = nInvoiceType;
			FormTitle = Txt.Get("InvoicePanel_Caption");
		}

		protected override void OnFormCreate() {
			AddHeader(InvoiceTypeConverter.ToDisplayString(m_nInvoiceType));

			// Each item pairs a display string with a state code; SelectedObject is that code
			// string, which fill-in, read-out and the "PAID" comparison rely on.
			m_aInvoiceStateSelector = AddSelectorComponent(Txt.Get("InvoicePanel_InvoiceState"));
			m_aInvoiceStateSelector.Mandatory = true;
			__AddInvoiceState(InvoiceState.Unknown);
			__AddInvoiceState(InvoiceState.Open);
			__AddInvoiceState(InvoiceState.Overdue);
			__AddInvoiceState(InvoiceState.Paid);
			// Choosing the paid state prefills the paid amount from the totals.
			m_aInvoiceStateSelector.SelectedIndexChanged +=
				new EventHandler(InvoiceStateSelector_SelectedIndexChanged);

			m_aAmountPaidCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_AmountPaid"));
			m_aAmountPaidCalcPad.AmountChanged += new EventHandler(AmountPaidCalcPad_AmountChanged);

			AddHeader(Txt.Get("InvoicePanel_InvoiceHeading"));

			m_aPayerSelector = AddPayeeComponent(Txt.Get("InvoicePanel_PayerName"));
			m_aPayerSelector.Mandatory = true;
			m_aPayerSelector.Payees = Model.Payees;
			// Both flags are set, so the selector offers payers and payees alike.
			m_aPayerSelector.PayeeTypes = PayeeTypes.Payer | PayeeTypes.Payee;
			m_aPayerSelector.PayeeSelected += new EventHandler<PayeeEventArgs>(PayerSelector_PayeeSelected);

			m_aCustomerNumberTextBox = AddTextComponent(Txt.Get("InvoicePanel_CustomerNumber"), FormTextInputMode.String);

			m_aInvoiceNumberTextBox = AddTextComponent(Txt.Get("InvoicePanel_InvoiceNumber"), FormTextInputMode.String);
			m_aInvoiceNumberTextBox.Mandatory = true;

			m_aInvoiceDatePicker = AddDatePickerComponent(Txt.Get("InvoicePanel_InvoiceDate"));
			m_aInvoiceDatePicker.Mandatory = true;
			m_aInvoiceDatePicker.DateChanged += new EventHandler(InvoiceDatePicker_DateChanged);

			m_aInvoiceAmountCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_InvoiceAmount"));
			m_aInvoiceAmountCalcPad.Mandatory = true;
			m_aInvoiceAmountCalcPad.NonZero = true;
			// The chosen prefix is the invoice's currency code; _UpdateDunning and
			// _UpdateAmountOpen read it for decimal places and currency formatting.
			m_aInvoiceAmountCalcPad.PrefixChoices = ModelRegionInfo.GetCurrencyCodes(AcctCurrencyTypes.Active);
			m_aInvoiceAmountCalcPad.AmountChanged += new EventHandler(InvoiceAmountCalcPad_AmountChanged);
			m_aInvoiceAmountCalcPad.PrefixChoiceChanged += new EventHandler(InvoiceAmountCalcPad_PrefixChoiceChanged);

			m_aDueDateSelector = AddDatePickerComponent(Txt.Get("InvoicePanel_DueDate"));
			m_aDueDateSelector.DateChanged += new EventHandler(DueDateSelector_DateChanged);

			// Only receivable invoices get dunning components; for any other type the dunning
			// fields remain null.
			if (m_nInvoiceType == InvoiceType.Receivable) {
				AddHeader(Txt.Get("InvoicePanel_DunningHeading"));

				m_aDunningDateSelector = AddDatePickerComponent(Txt.Get("InvoicePanel_DunningDate"));
				m_aDunningDateSelector.DateChanged += new EventHandler(DunningDateSelector_DateChanged);

				m_aDunningLevelSelector = AddSelectorComponent(Txt.Get("InvoicePanel_DunningLevel"));
				m_aDunningLevelSelector.SelectedIndexChanged += new EventHandler(DunningLevelSelector_SelectedIndexChanged);
				__AddDunningLevel(InvoiceDunningLevel.Gentle);
				__AddDunningLevel(InvoiceDunningLevel.First);
				__AddDunningLevel(InvoiceDunningLevel.Second);
				__AddDunningLevel(InvoiceDunningLevel.Third);
				__AddDunningLevel(InvoiceDunningLevel.Final);

				m_aDunningChargeCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_DunningCharge"));
				// Hidden at first; _UpdateDunning shows it once the dunning level is First or
				// higher.
				m_aDunningChargeCalcPad.Visible = false;
				m_aDunningChargeCalcPad.AmountChanged += new EventHandler(DunningChargeCalcPad_AmountChanged);

				m_aDunningInterestInfo = AddSmallText(Txt.Get("InvoicePanel_DunningInterestInfo"));
				m_aDunningInterestInfo.Visible = false;

				m_aDunningInterestPercentCalcPad = AddCalcPadComponent(Txt.Get("InvoicePanel_DunningInterestPercent"));
				// The pad shows "%" in place of a currency, and its balance starts empty;
				// _UpdateDunning later puts the computed interest text there.
				m_aDunningInterestPercentCalcPad.CurrencySymbol = "%";
				m_aDunningInterestPercentCalcPad.Balance = string.Empty;
				m_aDunningInterestPercentCalcPad.Visible = false;
				m_aDunningInterestPercentCalcPad.AmountChanged += new EventHandler(DunningInterestPercentCalcPad_AmountChanged);

				// Local helper that adds a level as display string plus code, matching how the
				// state items are added.
				void __AddDunningLevel(InvoiceDunningLevel nLevel) {
					m_aDunningLevelSelector.AddItem(
						InvoiceDunningLevelConverter.ToDisplayString(nLevel),
						InvoiceDunningLevelConverter.ToCode(nLevel));
				}
			}

			// The result is tested for null wherever it is used.
			m_aCategorySelector = AddCategorySection();

			void __AddInvoiceState(InvoiceState nState) {
				m_aInvoiceStateSelector.AddItem(
					InvoiceStateConverter.ToDisplayString(nState),
					InvoiceStateConverter.ToCode(nState));
			}
		}

		protected override void OnFormFillIn(object aObject) {
			var aInvoice = (Invoice) aObject;

			// States and dunning levels are selected by their code strings, not by index.
			m_aInvoiceStateSelector.SelectedObject = aInvoice.InvoiceStateCode;
			m_aAmountPaidCalcPad.Amount = aInvoice.AmountPaid;

			m_aPayerSelector.Text = aInvoice.Name;
			m_aCustomerNumberTextBox.Text = aInvoice.CustomerNumber;
			m_aInvoiceNumberTextBox.Text = aInvoice.InvoiceNumber;
			m_aInvoiceDatePicker.Date = aInvoice.InvoiceDate;

			m_aInvoiceAmountCalcPad.PrefixChoice = aInvoice.CurrencyCode;
			m_aInvoiceAmountCalcPad.Amount = aInvoice.Amount;

			m_aDueDateSelector.Date = aInvoice.DueDate;

			// These four checks skip the dunning fields for non-receivable invoices, whose dunning
			// components were never created.
			if (m_aDunningDateSelector != null) {
				m_aDunningDateSelector.Date = aInvoice.DunningDate;
			}
			if (m_aDunningLevelSelector != null) {
				m_aDunningLevelSelector.SelectedObject = aInvoice.DunningLevelCode;
			}
			if (m_aDunningChargeCalcPad != null) {
				m_aDunningChargeCalcPad.Amount = aInvoice.DunningCharge;
			}
			if (m_aDunningInterestPercentCalcPad != null) {
				m_aDunningInterestPercentCalcPad.Amount = aInvoice.DunningInterestPercent;
			}

			if (m_aCategorySelector != null) {
				m_aCategorySelector.Text = aInvoice.UserCategory;
			}

			// An invoice without a Parent starts with the focus on the payer field; one that has a
			// Parent starts on the state selector.
			if (aInvoice.Parent == null) {
				SetDefaultComponent(m_aPayerSelector);
			} else {
				SetDefaultComponent(m_aInvoiceStateSelector);
			}
		}

		// ------------------- FORM READ-OUT -------------------

		protected override void OnFormReadOut(object aObject) {
			var aInvoice = (Invoice) aObject;

			// All property writes are bracketed by BeginUpdate and EndUpdate, so any new write
			// belongs between them.
			aInvoice.BeginUpdate();

			aInvoice.InvoiceStateCode = (string) m_aInvoiceStateSelector.SelectedObject;
			aInvoice.AmountPaid = m_aAmountPaidCalcPad.Amount;

			aInvoice.Name = m_aPayerSelector.Text;
			aInvoice.CustomerNumber = m_aCustomerNumberTextBox.Text;
			aInvoice.InvoiceNumber = m_aInvoiceNumberTextBox.Text;
			aInvoice.InvoiceDate = m_aInvoiceDatePicker.Date;

			aInvoice.CurrencyCode = m_aInvoiceAmountCalcPad.PrefixChoice;
			aInvoice.Amount = m_aInvoiceAmountCalcPad.Amount;

			aInvoice.DueDate = m_aDueDateSelector.Date;

			if (m_aDunningDateSelector != null) {
				aInvoice.DunningDate = m_aDunningDateSelector.Date;
			}
			if (m_aDunningLevelSelector != null) {
				aInvoice.DunningLevelCode = (string) m_aDunningLevelSelector.SelectedObject;
			}
			if (m_aDunningChargeCalcPad != null) {
				aInvoice.DunningCharge = m_aDunningChargeCalcPad.Amount;
			}
			if (m_aDunningInterestPercentCalcPad != null) {
				aInvoice.DunningInterestPercent = m_aDunningInterestPercentCalcPad.Amount;
			}

			// With no category section this stores null, which clears any existing user category.
			aInvoice.UserCategory = (m_aCategorySelector?.Text);

			aInvoice.EndUpdate();
		}

		// ------------------- AFTER EDITING -------------------

		protected override void OnFormAddObject(object aObject) {
			var aInvoice = (Invoice) aObject;
			// Called for a newly created invoice so that it joins the model's invoice list.
			Model.Invoices.Add(aInvoice);
		}

		// ------------------- CALLBACKS -------------------

		private void InvoiceStateSelector_SelectedIndexChanged(object sender, EventArgs e) {
			// Skipped during fill-in, so loading an invoice that is already paid does not
			// overwrite its stored paid amount.
			if (FormFillingIn) {
				return;
			}

			var sInvoiceStateCode = (string) m_aInvoiceStateSelector.SelectedObject;
			// Paid means the whole amount due. For example, an amount of 100, a dunning charge of
			// 5 and interest of 1.20 put 106.20 into the paid pad.
			if (sInvoiceStateCode == "PAID") {
				m_aAmountPaidCalcPad.Amount = m_aInvoiceAmountCalcPad.Amount +
					m_nDunningCharge + m_nDunningInterestAmount;
			}
		}

		private void AmountPaidCalcPad_AmountChanged(object sender, EventArgs e) {
			_UpdateAmountOpen();
		}

		private void PayerSelector_PayeeSelected(object sender, PayeeEventArgs e) {
			Payee aPayee = e.Payee;
			// A null payee is ignored. Otherwise the name, the customer number and, if present,
			// the category are overwritten from the payee.
			if (aPayee != null) {
				m_aPayerSelector.Text = aPayee.Name;
				m_aCustomerNumberTextBox.Text = aPayee.CustomerNumber;

				if (m_aCategorySelector != null) {
					m_aCategorySelector.Text = aPayee.UserCategory;
				}
			}
		}

		private void InvoiceDatePicker_DateChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		private void InvoiceAmountCalcPad_AmountChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		private void InvoiceAmountCalcPad_PrefixChoiceChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		private void DueDateSelector_DateChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		private void DunningDateSelector_DateChanged(object sender, EventArgs e) {
			_UpdateDunning();

			// Advance the dunning level?
			//
			if (!FormFillingIn) {
				if (m_aDunningLevelSelector != null) {
					// MinValue is the picker's empty date.
					if (m_aDunningDateSelector.Date == DateTime.MinValue) {
						// Dunning date was deleted: reset dunning level to Unknown
						//
						m_aDunningLevelSelector.Text = null;
					}
					else if (m_aDunningDateSelector.Date <= DateTime.Today) {
						// Don't allow increasing the dunning level into the future
						//
						var aInvoice = (Invoice) FormObject;
						// The level is taken from the stored invoice, not from the selector.
						// Repeated date changes in one session therefore advance only one step: a
						// stored First becomes Second, and another date change still gives Second.
						InvoiceDunningLevel nDunningLevel = aInvoice.DunningLevel;
						// Final is the cap, and the step relies on the enum values being in
						// escalation order.
						if (nDunningLevel < InvoiceDunningLevel.Final) {
							nDunningLevel += 1;
							m_aDunningLevelSelector.SelectedObject =
								InvoiceDunningLevelConverter.ToCode(nDunningLevel);
						}
					}
				}
			}
		}

		private void DunningLevelSelector_SelectedIndexChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		private void DunningChargeCalcPad_AmountChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		private void DunningInterestPercentCalcPad_AmountChanged(object sender, EventArgs e) {
			_UpdateDunning();
		}

		/// <summary>
		/// Both totals are reset first, so hidden or missing dunning inputs add nothing to the
		/// amount due. Without a dunning section they stay zero.
		/// </summary>
		private void _UpdateDunning() {
			m_nDunningCharge = 0.0m;
			m_nDunningInterestAmount = 0.0m;

			if (m_aDunningLevelSelector == null) {
				_UpdateAmountOpen();
				return;
			}

			var sDunningLevelCode = (string) m_aDunningLevelSelector.SelectedObject;
			InvoiceDunningLevel nDunningLevel = InvoiceDunningLevelConverter.FromCode(sDunningLevelCode);
			string sCurrencyCode = m_aInvoiceAmountCalcPad.PrefixChoice;

			// Levels below First hide the charge and interest components. Their values are kept,
			// but they are not counted, because the totals remain zero.
			if (nDunningLevel >= InvoiceDunningLevel.First) {
				m_aDunningChargeCalcPad.Visible = true;
				m_aDunningInterestInfo.Visible = true;
				m_aDunningInterestPercentCalcPad.Visible = true;
				
				// Interest runs from the date when the invoice counts as in default, which is
				// derived from the invoice and due dates, up to the dunning date.
				DateTime dInDefaultDate =
					Invoice.DetermineInDefaultDate(
						m_aInvoiceDatePicker.Date, m_aDueDateSelector.Date);

				// The currency's decimal count is passed to the interest computation along with
				// the amount and percent.
				int nDecPlaces = ModelRegionInfo.GetCurrencyDecimals(sCurrencyCode);
				m_nDunningCharge =
					m_aDunningChargeCalcPad.Amount;
				m_nDunningInterestAmount =
					Invoice.ComputeInterestAmount(
						dInDefaultDate,
						m_aDunningDateSelector.Date,
						m_aInvoiceAmountCalcPad.Amount,
						m_aDunningInterestPercentCalcPad.Amount,
						nDecPlaces);

				// A zero or negative interest leaves the percent pad's balance null, so no
				// interest text is shown.
				string sDunningInterestInfo = null;
				if (m_nDunningInterestAmount > 0.0m) {
					sDunningInterestInfo = Txt.Format("InvoicePanel_DunningInterestAmount",
						dInDefaultDate.ToShortDateString(),
						ModelAmount.FormatCurrency(m_nDunningInterestAmount, sCurrencyCode));
				}
				m_aDunningInterestPercentCalcPad.Balance = sDunningInterestInfo;
			} else {
				m_aDunningChargeCalcPad.Visible = false;
				m_aDunningInterestInfo.Visible = false;
				m_aDunningInterestPercentCalcPad.Visible = false;
			}

			_UpdateAmountOpen();
		}

		/// <summary>
		/// The amount due is the invoice amount plus the dunning charge plus interest, and the open
		/// amount is that due minus the amount paid. For example, 100 + 5 + 1.20 = 106.20; with 110
		/// paid the open amount is -3.80, shown as 3.80 with the negative wording.
		/// </summary>
		private decimal _UpdateAmountOpen() {
			decimal nAmountDue =
				m_aInvoiceAmountCalcPad.Amount +
				m_nDunningCharge +
				m_nDunningInterestAmount;

			decimal nAmountOpen = 0.0m;
			// If the amount due is zero or less, the balance is blank and the method returns 0.
			if (nAmountDue > 0.0m) {
				nAmountOpen = nAmountDue - m_aAmountPaidCalcPad.Amount;

				var sAmountOpen = ModelAmount.FormatCurrency(
					Math.Abs(nAmountOpen), m_aInvoiceAmountCalcPad.PrefixChoice);

				if (nAmountOpen < 0.0m) {
					m_aAmountPaidCalcPad.Balance =
						Txt.Format("InvoicePanel_AmountOpenNegative", sAmountOpen);
				} else if (nAmountOpen == 0.0m) {
					m_aAmountPaidCalcPad.Balance =
						Txt.Get("InvoicePanel_AmountOpenZero");
				} else {
					m_aAmountPaidCalcPad.Balance =
						Txt.Format("InvoicePanel_AmountOpenPositive", sAmountOpen);
				}
			} else {
				// No amount: blank balance
				m_aAmountPaidCalcPad.Balance = string.Empty;
			}

			return nAmountOpen;
		}


		// ------------------- DATA -------------------

		private InvoiceType m_nInvoiceType;

		private FormSelectorComponent m_aInvoiceStateSelector;
		private FormCalcPadComponent m_aAmountPaidCalcPad;

		private PayeeComponent m_aPayerSelector;
		private FormTextComponent m_aCustomerNumberTextBox;

		private FormTextComponent m_aInvoiceNumberTextBox;
		private FormDateComponent m_aInvoiceDatePicker;
		private FormCalcPadComponent m_aInvoiceAmountCalcPad;

		private FormDateComponent m_aDueDateSelector;

		/// <summary>
		/// The dunning components below are null unless the invoice type is Receivable.
		/// </summary>
		private FormDateComponent m_aDunningDateSelector;
		private FormSelectorComponent m_aDunningLevelSelector;
		private FormCalcPadComponent m_aDunningChargeCalcPad;

		/// <summary>
		/// An info line shown and hidden together with the dunning charge and percent pads.
		/// </summary>
		private FormComponent m_aDunningInterestInfo;
		private FormCalcPadComponent m_aDunningInterestPercentCalcPad;

		private CategoryComponent m_aCategorySelector;

		private decimal m_nDunningCharge; // Dunning Charge, NOT to be confused with Dunning Interest Amount !
		/// <summary>
		/// Computed by _UpdateDunning from the percent and dates, never entered directly. Both
		/// fields feed the amount due in _UpdateAmountOpen and the paid prefill.
		/// </summary>
		private decimal m_nDunningInterestAmount;
	}
}
