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
        NewItem,

        // The names Payments and PortfItemPanel use: an item of an online account comes from the
        // bank and is edited as an existing item; an offline one is edited like a new one.
        OnlineEdit = Online,
        OfflineEdit = Offline,
        ExistingItem = Online,
    }

    #endregion // PortItemPanelState
}
