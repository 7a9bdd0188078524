/*
 * Tells whether a form opens enabled: true for the New, EditOkCancel, Done, All and Settings
 * modes, false for any other mode.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;

using Galvira.Util;
using Galvira.BotUtil;

namespace Galvira.Forms {
  public static class FormModeHelpers {
    public static bool IsFormEnabledOnStartUp(FormMode nMode) {
      return nMode == FormMode.New || nMode == FormMode.EditOkCancel || nMode ==FormMode.Done || nMode == FormMode.All || nMode == FormMode.Settings;
    }
  }
}
