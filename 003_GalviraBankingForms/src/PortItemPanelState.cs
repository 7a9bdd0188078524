namespace Galvira.BankingForms
{
    #region PortItemPanelState

    /// <summary>
    /// Whether a portfolio item panel shows an online, an offline or a new item.
    /// </summary>
    public enum PortItemPanelState
    {
        Online,
        Offline,
        NewItem
    }

    #endregion // PortItemPanelState
}
