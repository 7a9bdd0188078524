/*
 * Shows the model's exchange rates through an ExchangeRatesView and a generic
 * ModelObjectListAdapter, with add, edit, delete, print and a download action. The adapter is
 * created once in OnSetup. _UpdateAdapter refills its items, status and empty text at setup and on
 * every Changed event from the view. Delete is enabled only while at least one rate is checked and
 * none of the checked rates is fixed. For one OEM name, the first showing can start a download on
 * its own.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;
using Galvira.Banking;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.Android;

namespace Galvira.Banking
{
public sealed class ViewExchangeRates: ViewBase
{
// public methods

    public
    ViewExchangeRates(IMainActivityLegacy aMainActivity): base(aMainActivity, ViewID.ExchangeRates, Resource.Layout.viewexchangerates)
    {
    }

    protected override void
    OnSetup(ViewGroup aViewLayout)
    {
        m_aModelView = new ExchangeRatesView(ModelSession.Singleton.Model);
        m_aModelView.Changed += ModelView_Changed;

        // Created once and reused; _UpdateAdapter only replaces its items and status.
        m_aAdapter = new ModelObjectListAdapter(0, 0);
        SetListAdapter(m_aAdapter);

        _UpdateAdapter();

        EnableSendReceive(GetString(Resource.String.viewexchangerates_download), true);
        EnablePrint(true);
    }

    protected override void
    OnShown()
    {
        // An automatic download needs all four: the matching OEM name, no earlier start from this
        // view instance, a Banking object that is not busy, and the model reporting
        // ShouldDownload.
        if (ModelOEM.OEMName == "VALNORIA" &&
            !m_fStartedDownload &&
            MainActivity.Banking != null && !MainActivity.Banking.InProgress &&
            ModelSession.Singleton.Model.ExchangeRates.ShouldDownload)
        {
            // Set before the call, so later OnShown calls on this instance never start it again.
            m_fStartedDownload = true;

            MainActivity.Banking.DownloadExchangeRates();
        }
    }

    public override IModelObjectView
    ModelView
    {
        get { return m_aModelView; }
    }

    protected override void
    OnTeardown()
    {
        if (m_aModelView != null)
        {
            m_aModelView.Changed -= ModelView_Changed;
            m_aModelView.Dispose();
            m_aModelView = null;
        }

        m_aAdapter = null;
    }

    protected override ModelObject
    OnGetObject(int nPosition)
    {
        return m_aAdapter.GetObjectAt(nPosition);
    }

    protected override void
    OnAdd()
    {
        _AddExchangeRate();
    }

    protected override void
    OnSendReceive()
    {
        // The manual download has none of the guards that OnShown applies.
        MainActivity.Banking.DownloadExchangeRates();
    }

    protected override void
    OnUpdateSelectionContext()
    {
        bool fEnable = false;
        ModelObjectList aCheckedRates = GetCheckedObjects();

        // For example, checked rates {non-fixed, fixed} give false, two non-fixed rates give true,
        // and no checked rates give false.
        if (aCheckedRates != null && aCheckedRates.Count > 0)
        {
            fEnable = true;

            foreach (ExchangeRate aRate in aCheckedRates)
            {
                if (aRate.Fixed) { fEnable = false; break; }
            }
        }

        EnableDeleteButton(true, fEnable);
    }

    protected override void
    OnListItemClick(int nPosition)
    {
        // The cast expects every adapter item to be an ExchangeRate, since the items come from the
        // exchange rate view.
        ExchangeRate aRate = (ExchangeRate)m_aAdapter.GetObjectAt(nPosition);

        if (aRate != null)
        {
            MainActivity.Payments.ShowExchangeRate(aRate, FormMode.Edit);
        }
    }

    private void
    ModelView_Changed(Object sender, EventArgs e)
    {
        _UpdateAdapter();
    }

    private void
    _UpdateAdapter()
    {
        m_aAdapter.SetItems(m_aModelView.GetObjects());
        m_aAdapter.SetStatus(m_aModelView.StatusLabel, m_aModelView.StatusValueDisplayString);

        SetEmptyText(m_aModelView.EmptyText);
    }

    private void
    _AddExchangeRate()
    {
        ExchangeRate aExchangeRate = m_aModelView.NewExchangeRate();

        // NewExchangeRate can return null, and then no form opens.
        if (aExchangeRate != null)
        {
            MainActivity.Payments.ShowExchangeRate(aExchangeRate, FormMode.Edit);
        }
    }

// private fields

    private ExchangeRatesView    m_aModelView;
    private ModelObjectListAdapter    m_aAdapter;
    /// <summary>
    /// Limits the automatic download in OnShown to once per view instance.
    /// </summary>
    private bool                 m_fStartedDownload;

} // ViewExchangeRates
} // Galvira.Banking
