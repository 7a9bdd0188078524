using Android.App;
using Android.Content;
using Android.Views;

namespace Galvira.BotUtil
{
  /// <summary>
  /// Simple activity that can host a single BotFragment in its
  /// content area. The host activity will manage the lifetime
  /// of the fragment. This is not much use for activities that
  /// have a lot of fragments, but can be more than substitute
  /// for simple activities that otherwise aren't re-entrant.
  /// </summary>
  public class BotFragmentActivity : Activity
  {
    private BotFragment m_aFragment;
    /// <summary>
    /// True between OnStart and OnStop; decides whether a fragment swapped in mid-life must be
    /// stopped and started by hand.
    /// </summary>
    private bool m_fStarted;

    /// <summary>
    /// Method called when scene becomes visible
    /// </summary>
    protected override void OnStart()
    {
      base.OnStart();
      m_fStarted = true;

      if (m_aFragment != null)
        m_aFragment.OnStart();
    }

    /// <summary>
    /// Method called when scene becomes hidden
    /// </summary>
    protected override void OnStop()
    {
      if (m_aFragment != null)
        m_aFragment.OnStop();

      m_fStarted = false;
      base.OnStop();
    }

    /// <summary>
    /// Method called when scene destroyed
    /// </summary>
    protected override void OnDestroy()
    {
      // The fragment's view is torn down after the base activity has finished its own destruction.
      base.OnDestroy();

      if (m_aFragment != null)
      {
        m_aFragment.DestroyView();
        m_aFragment.DetachActivity();
        m_aFragment = null;
      }
    }

    /// <summary>
    /// Activity result callback
    /// </summary>
    protected override void OnActivityResult(
      int nRequestCode, Result nResultCode, Intent aData)
    {
      if (m_aFragment != null)
        m_aFragment.OnActivityResult(nRequestCode, nResultCode, aData);
    }

    /// <summary>
    /// Method called to create context menu
    /// </summary>
    public override void OnCreateContextMenu(IContextMenu aMenu,
      View aView, IContextMenuContextMenuInfo aMenuInfo)
    {
      if (m_aFragment != null)
        m_aFragment.OnCreateContextMenu(aMenu, aView, aMenuInfo);
    }

    /// <summary>
    /// Method called when context menu item selected
    /// </summary>
    public override bool OnContextItemSelected(IMenuItem aMenuItem)
    {
      return (m_aFragment != null && m_aFragment.OnContextItemSelected(aMenuItem));
    }

    /// <summary>
    /// Creates the view that the specified fragment provides,
    /// and adds it to the scene's content area. Layout resource
    /// files are substituted inline.
    /// </summary>
    public View ReplaceFragment(int nContainerResID, BotFragment aFragment)
    {
      // The outgoing fragment is stopped before the new one is attached, so the two are never
      // started at once.
      if (m_aFragment != null && m_fStarted)
        m_aFragment.OnStop();

      aFragment.AttachActivity(this);

      var aContainerView = (ViewGroup)FindViewById(nContainerResID);
      // A missing container is allowed; the new view then becomes the whole content view.
      View aResultView = aFragment.CreateView(aContainerView);

      if (aContainerView != null)
      {
        aContainerView.RemoveAllViews();
        aContainerView.AddView(aResultView);
      }
      else
      {
        SetContentView(aResultView);
      }

      // The old fragment is destroyed only after its view has been removed from the container and
      // the new view is in place.
      if (m_aFragment != null)
      {
        m_aFragment.DestroyView();
        m_aFragment.DetachActivity();
        m_aFragment = null;
      }

      m_aFragment = aFragment;
      m_aFragment.OnActivityCreated();

      // Only a visible activity starts the new fragment; otherwise OnStart does it later.
      if (m_fStarted)
        m_aFragment.OnStart();

      return (aResultView);
    }

    /// <summary>
    /// Destroys the view provided by the current fragment.
    /// </summary>
    public void RemoveFragment(int nContainerResID)
    {
      if (m_aFragment != null && m_fStarted)
        m_aFragment.OnStop();

      var aContainerView = (ViewGroup)FindViewById(nContainerResID);
      if (aContainerView != null)
        aContainerView.RemoveAllViews();

      if (m_aFragment != null)
      {
        m_aFragment.DestroyView();
        m_aFragment.DetachActivity();
        m_aFragment = null;
      }
    }
  }
}
