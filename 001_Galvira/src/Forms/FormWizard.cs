namespace Galvira.Forms {
  /// <summary>
  /// Panels are numbered 0 to PanelCount-1; WizardNext returning a number outside that range ends
  /// the wizard.
  /// </summary>
  public abstract class FormWizard {
    protected FormWizard(int nPanelCount) {
      m_nPanelCount = nPanelCount;
    }

    public int PanelCount { get {  return m_nPanelCount; } }

    public abstract FormPanel CreatePanel(int nPanelNumber);
    public abstract string GetPanelTitle(int nPanelNumber);

    public abstract int WizardNext(int nPanelNumber);
    public abstract void WizardOK();
    public abstract void WizardCancel();

    private int m_nPanelCount;
  }
}
