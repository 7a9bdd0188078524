/*
 * Holds the amount, currency, date, payee name and text lines of one payment for a header
 * component on a form panel. Each setter compares the new value with the stored one and, only when
 * it differs, stores it and raises that property's own change event. ValueText and DateText
 * rebuild their display strings from the current fields on every read, so they always show the
 * latest values. Text is tied to ValueText, so the component's general text is always the
 * formatted amount.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Base style for header components representing a payment (cash flow) with amount, date, payee and comments.
  /// </summary>
  public abstract class PaymtHeaderComponent : FormComponentImpl
  {
    private decimal  m_nValue     = 0.0M;
    private string   m_sCurrency  = null;

    private DateTime m_tDate      = DateTime.Today;

    private string   m_sPayeeName = null;

    private string[] m_sTextLines = null;
    

    protected PaymtHeaderComponent(FormPanelImpl aPanel) : base(aPanel)
    {
    }

    /// <summary>
    /// Sealed so subclasses cannot change what Text shows, and the empty setter throws away
    /// anything assigned to it.
    /// </summary>
    public sealed override string Text 
    {
      get { return this.ValueText; }

      set {}
    }


    public decimal Value
    {
      get { return m_nValue; }

      set
      {
        // Assigning the current value again raises no ValueChanged event; the other setters follow
        // the same rule.
        if (value != m_nValue)
        {
          m_nValue = value;

          this.OnValueChanged(EventArgs.Empty);
        }
      }
    }

    public string Currency
    {
      get { return m_sCurrency; }

      set
      {
        if (value != m_sCurrency)
        {
          m_sCurrency = value;

          this.OnCurrencyChanged(EventArgs.Empty);
        }
      }
    }

    public string ValueText
    {
      get
      {
        string sAmount = ModelAmount.FormatCurrency(m_nValue, m_sCurrency);

        // Only positive amounts get an explicit plus sign, so a positive amount such as 12.50
        // reads as "+" followed by the formatted amount. Zero and negative amounts keep whatever
        // FormatCurrency returns.
        if (m_nValue > 0.0M) sAmount = "+" + sAmount;

        return sAmount;
      }
    }


    public DateTime Date
    {
      get { return m_tDate; }

      set
      {
        if (value != m_tDate)
        {
          m_tDate = value;

          this.OnDateChanged(EventArgs.Empty);
        }
      }
    }
 
    public string DateText
    {
      get
      {
        string sDateText = null;

        // A date equal to DateTime.MinValue, which is what a default DateTime holds, shows the
        // localized no-date text instead of a formatted date.
        if (m_tDate > DateTime.MinValue)
        {
          sDateText = Model.FormatDate(m_tDate);

          // The time is added only when it is not exactly midnight. Today, the initial value, has
          // no time part, so it shows the date alone, while 14:30 adds a comma, the short time and
          // a localized suffix.
          if (m_tDate.TimeOfDay != TimeSpan.Zero)
          {
            sDateText += ", " + m_tDate.ToShortTimeString() + " " + Txt.Get("PaymtHeaderComponent_Time");
          }
        }
        else
        {
          sDateText = Txt.Get("PaymtHeaderComponent_NoDate");
        }

        return sDateText;
      }
    }


    public string PayeeName
    {
      get { return m_sPayeeName; }

      set
      {
        if (value != m_sPayeeName)
        {
          m_sPayeeName = value;

          this.OnPayeeNameChanged(EventArgs.Empty);
        }
      }
    }

    public string[] TextLines
    {
      get { return m_sTextLines; }

      set
      {
        // For arrays, != compares references. Replacing the array with a new one that has equal
        // contents still raises the event, while changing the current array in place raises
        // nothing.
        if (value != m_sTextLines)
        {
          m_sTextLines = value;

          this.OnTextLinesChanged(EventArgs.Empty);
        }
      }
    }
    

    public event EventHandler ValueChanged;

    public event EventHandler CurrencyChanged;

    public event EventHandler DateChanged;

    public event EventHandler PayeeNameChanged;

    public event EventHandler TextLinesChanged;


    /// <summary>
    /// Each On* method is virtual so subclasses can react to the change, and it raises the event
    /// only when at least one handler is attached.
    /// </summary>
    protected virtual void OnValueChanged(EventArgs e)
    {
      if (ValueChanged != null)
        ValueChanged(this, e);
    }

    protected virtual void OnCurrencyChanged(EventArgs e)
    {
      if (CurrencyChanged != null) 
        CurrencyChanged(this, e);
    }

    protected virtual void OnDateChanged(EventArgs e)
    {
      if (DateChanged != null)
        DateChanged(this, e);
    }

    protected virtual void OnPayeeNameChanged(EventArgs e)
    {
      if (PayeeNameChanged != null)
        PayeeNameChanged(this, e);
    }
 
    protected virtual void OnTextLinesChanged(EventArgs e)
    {
      if (TextLinesChanged != null)
        TextLinesChanged(this, e);
    }
  }
}
