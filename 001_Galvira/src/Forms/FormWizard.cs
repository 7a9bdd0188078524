namespace Galvira.Forms {
  /// <summary>
  /// Panels are numbered 0 to PanelCount-1; WizardNext returning a number outside that range ends
  /// the wizard. A wizard made without a panel count runs from StartPanel through the panels that
  /// OnCreatePanel and OnWizardNext give, until OnWizardNext returns a negative number.
  /// </summary>
  public abstract class FormWizard {
    protected FormWizard(int nPanelCount) {
      m_nPanelCount = nPanelCount;
    }

    protected FormWizard() : this(System.Int32.MaxValue) {
    }

    public int PanelCount { get {  return m_nPanelCount; } }

    public virtual int StartPanel { get { return 0; } }
    public virtual string WizardTitle { get { return null; } }

    public virtual FormPanel CreatePanel(int nPanelNumber) { return OnCreatePanel(nPanelNumber); }
    public virtual string GetPanelTitle(int nPanelNumber) { return WizardTitle; }
    public virtual int WizardNext(int nPanelNumber) { return OnWizardNext(nPanelNumber); }

    protected virtual FormPanel OnCreatePanel(int nPanelNumber) { return null; }
    public virtual int OnWizardNext(int nPanelNumber) { return -1; }

    /// <summary>
    /// The panels shown before the current one (kept by the wizard activity for Back).
    /// </summary>
    internal System.Collections.Generic.Stack<int> PreviousPanels { get; } = new System.Collections.Generic.Stack<int>();

    /// <summary>
    /// Back no longer returns to the panels shown so far.
    /// </summary>
    public void ClearPanelHistory() { PreviousPanels.Clear(); }

    public abstract void WizardOK();
    public abstract void WizardCancel();

    private int m_nPanelCount;
  }
}
