/*
 * Base for a date field whose value is supplied by a derived class; DateTime.MinValue stands for
 * no date. The field keeps an optional range, which SetSafeDate uses to clamp dates and Validate
 * uses to report errors. The date is exchanged with the form as text in yyyy-MM-dd form. Date and
 * range changes raise their events and then revalidate the form.
 */
using System;


namespace Galvira.Forms {

	public abstract class FormDateComponent:FormComponentImpl {

		public FormDateComponent(FormPanelImpl aPanel)
			: base(aPanel) {
		}

		public abstract DateTime Date { get; set; }
		public event EventHandler DateChanged;
		public event EventHandler DateRangeChanged;

		public DateTime MinDate {
			get { return m_tMinDate; }
		}

		public DateTime MaxDate {
			get { return m_tMaxDate; }
		}

		/// <summary>
		/// Sets a date that may lie outside the range: it is moved into it (an unset date stays
		/// unset).
		/// </summary>
		public void SetSafeDate(DateTime tDate) {
			if (tDate != DateTime.MinValue) {
				if (m_tMinDate != DateTime.MinValue && tDate < m_tMinDate)
					tDate = m_tMinDate;
				// An upper bound of MinValue or MaxValue counts as unset and does not clamp.
				if (m_tMaxDate != DateTime.MinValue && m_tMaxDate != DateTime.MaxValue && tDate > m_tMaxDate)
					tDate = m_tMaxDate;
			}
			Date = tDate;
		}

		public void SetDateRange(DateTime tMinDate, DateTime tMaxDate) {
			// The current date is not moved into the new range; Validate reports it if it falls
			// outside.
			m_tMinDate = tMinDate;
			m_tMaxDate = tMaxDate;

			OnDateRangeChanged(EventArgs.Empty);
		}


		protected sealed override string GetText() {
			DateTime tDate = Date;
			if (tDate != DateTime.MinValue)
				return _FormatDate(tDate);
			else
				return null;
		}

		protected sealed override void SetText(string sText) {
			if (string.IsNullOrEmpty(sText)) {
				Date = DateTime.MinValue;
				return;
			}
			Date = _ParseDate(sText);
		}

		public override bool Validate() {
			if (!base.Validate())
				return false;

			DateTime tDate = Date;
			if (tDate != DateTime.MinValue) {
				// With the default bounds of MinValue and MaxValue, no set date can fail these
				// checks.
				if (tDate < m_tMinDate) {
					ErrorText = Galvira.Util.Txt.Format("FormDateComponent_ValidationFailMinDate", new object[] { m_tMinDate });
					return false;
				}
				if (tDate > m_tMaxDate) {
					ErrorText = Galvira.Util.Txt.Format("FormDateComponent_ValidationFailMaxDate", new object[] { m_tMaxDate });
					return false;
				}
			}
			return true;
		}

		protected virtual void OnDateChanged(EventArgs e) {
			if (this.DateChanged != null)
				DateChanged(this, e);

			base.Form.FormRevalidateComponents();
		}

		protected virtual void OnDateRangeChanged(EventArgs e) {
			if (this.DateRangeChanged != null)
				DateRangeChanged(this, e);

			base.Form.FormRevalidateComponents();
		}

		private static DateTime _ParseDate(string sValue) {
			DateTime tDateTime = DateTime.MinValue;
			if (sValue != null && sValue.Length >= 10) {
				// Only the first ten characters are read, so a value with a time after the date
				// still parses. A failed parse leaves MinValue, meaning no date.
				DateTime.TryParseExact(sValue.Substring(0, 10), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.AssumeLocal, out tDateTime);
			}
			return tDateTime;
		}

		private static string _FormatDate(DateTime tDate) {
			if (tDate == DateTime.MinValue)
				return null;
			return tDate.ToString("yyyy-MM-dd");
		}

		private DateTime m_tMinDate = DateTime.MinValue;
		private DateTime m_tMaxDate = DateTime.MaxValue;

	}

}
