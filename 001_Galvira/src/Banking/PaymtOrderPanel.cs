/*
 * Payment order panel built from the schema for the given order type. An account list is offered
 * only for top-level payments (Parent null); otherwise null is passed. A save-payee checkbox is
 * added only for SEPA single remittances, SEPA single direct debits and international remittances.
 */
using Galvira.FinModel;
using Galvira.Util;

namespace Galvira.Banking
{
	internal class PaymtOrderPanel : PaymtSchemaPanelImpl
	{
		#region Constructor

		public PaymtOrderPanel(AcctPaymt aPaymt, OutboxOrderType nOrderType)
			: base(aPaymt.Model, aPaymt.Model.PaymtSchemas.GetOrderSchema(nOrderType),
			(aPaymt.Parent == null) ? aPaymt.Model.Accts.GetAccts(AcctTypes.Bank, true, false, nOrderType) : null,
			/* vOrderAccts */
			nOrderType)
		{
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.IntRemitt:
					m_fAddSavePayeeCheckBox = true;
					break;

				default:
					m_fAddSavePayeeCheckBox = false;
					break;
			}
		}

		#endregion


		#region Overrides

		protected override void OnFormCreate()
        {
			// Create components
			base.OnFormCreate();

			// The checkbox is appended after all components created by the base panel.
			if (m_fAddSavePayeeCheckBox)
			{
				this.AddSavePayeeCheckBox();
			}
        }

		#endregion


		#region Private variables

		private bool m_fAddSavePayeeCheckBox;

		#endregion
	}
}
