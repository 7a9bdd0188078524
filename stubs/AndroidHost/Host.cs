// The host's part: the device's engine that runs the app. It creates the [Application] class, starts the
// MainLauncher activity, keeps the queue pumped, executes the user's commands on the current screen and prints it.
// Tests drive it in-process: new Host(...).Start(), then Execute("tap ID"), Screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
	public sealed class Host
	{
		readonly Assembly m_aApp;

		/// <summary>A host for the app in aApp; its Resource class and Resources/, Assets/ folders are registered
		/// with the stand-in (the folders default to those beside the program).</summary>
		public Host(Assembly aApp, string sDataDir = null, string sResourcesDir = null, string sAssetsDir = null, Type tResource = null)
		{
			m_aApp = aApp;
			Device.Reset(sDataDir);
			tResource = tResource ?? aApp?.GetType((aApp.GetName().Name ?? "") + ".Resource") ?? aApp?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedTypes().Any(n => n.Name == "Layout"));
			if (tResource != null)
				Device.RegisterResources(tResource, sResourcesDir ?? Path.Combine(AppContext.BaseDirectory, "Resources"), sAssetsDir ?? Path.Combine(AppContext.BaseDirectory, "Assets"));
		}

		/// <summary>What the host reports after each command (toasts, errors), besides the screen.</summary>
		public List<string> Messages { get; } = new List<string>();

		/// <summary>Create the [Application] class (OnCreate), start the MainLauncher activity and pump.</summary>
		public bool Start() => Start(ActivityStack.FindLauncher(m_aApp));

		/// <summary>Start a given activity as the launcher (tests).</summary>
		public bool Start(Type tLauncher)
		{
			var tApplication = ActivityStack.FindApplication(m_aApp);
			if (tApplication != null)
				ActivityStack.CreateApplication(tApplication);
			if (tLauncher == null)
			{
				Messages.Add("No MainLauncher activity found in " + (m_aApp?.GetName().Name ?? "the app") + ".");
				return false;
			}
			var aIntent = new Android.Content.Intent(Android.Content.Intent.ActionMain) { ComponentType = tLauncher };
			aIntent.AddCategory(Android.Content.Intent.CategoryLauncher);
			aIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
			Application.Context.StartActivity(aIntent);
			Pump();
			return Device.TopActivity != null;
		}

		public Activity Activity => Device.TopActivity;

		/// <summary>Run the main thread's queue (also work that background threads post shortly after).</summary>
		public void Pump()
		{
			for (int i = 0; i < 5; i++)
			{
				Device.Pump();
				if (!Device.HasPendingWork)
					break;
				System.Threading.Thread.Sleep(20);
			}
		}

		//---------------------------------------------------------------------
		// Commands

		public const string Commands = "show | tap ID [N] | hold ID [N] | type ID TEXT | enter ID | check ID | pick ID N | menu ID | back | file PATH | camera PATH | text TEXT | refresh ID | wait MS | quit";

		/// <summary>Execute one command; returns what the host reports (messages, then the screen).</summary>
		public string Execute(string sCommand)
		{
			Messages.Clear();
			int nToasts = Device.Toasts.Count;
			string[] vs = (sCommand ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string sVerb = vs.Length > 0 ? vs[0].ToLowerInvariant() : "show";
			string sArg = vs.Length > 1 ? vs[1] : null;
			string sRest = vs.Length > 2 ? vs[2] : null;
			try
			{
				switch (sVerb)
				{
					case "show": break;
					case "tap": Tap(sArg, sRest); break;
					case "hold": Hold(sArg, sRest); break;
					case "type": Type(sArg, sRest ?? ""); break;
					case "enter": Enter(sArg); break;
					case "check": Check(sArg); break;
					case "pick": Pick(sArg, sRest); break;
					case "menu": Menu(vs.Length > 1 ? string.Join(" ", vs.Skip(1)) : null); break;
					case "back": Back(); break;
					case "file": Answer(Device.AnswerDocument(PathArg(sArg, sRest)), "document picker"); break;
					case "camera": Camera(PathArg(sArg, sRest)); break;
					case "refresh": Refresh(sArg); break;
					case "text": Device.RecognisedText = (sRest == null ? sArg : sArg + " " + sRest)?.Replace("\\n", "\n"); break;
					case "wait": System.Threading.Thread.Sleep(int.Parse(sArg ?? "100", CultureInfo.InvariantCulture)); break;
					default: Messages.Add("Unknown command. Commands: " + Commands); break;
				}
				Pump();
			}
			catch (HostException e)
			{
				Messages.Add(e.Message);
			}
			catch (Exception e)
			{
				Messages.Add("The app crashed: " + e.GetType().Name + ": " + e.Message);
				Messages.Add(e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "");
			}
			foreach (string sToast in Device.Toasts.Skip(nToasts))
				Messages.Add("toast: " + sToast);
			return string.Join(Environment.NewLine, Messages.Concat(new[] { Screen }));
		}

		sealed class HostException : Exception
		{
			public HostException(string sMessage) : base(sMessage) { }
		}

		static string PathArg(string sArg, string sRest)
		{
			string s = sRest == null ? sArg : sArg + " " + sRest;
			return s == null || s == "-" || s == "cancel" ? null : s;
		}

		void Answer(bool fAnswered, string sWhat)
		{
			if (!fAnswered)
				throw new HostException("No " + sWhat + " is waiting.");
		}

		void Camera(string sPath)
		{
			if (sPath != null && !File.Exists(sPath))
				throw new HostException("No such picture: " + sPath);
			if (!Device.AnswerCamera(sPath))
				Android.Hardware.Camera.HandIn(sPath);
		}

		// The views of the window on top: a dialog over the activity, else the activity (and overlays).
		IEnumerable<View> Roots
		{
			get
			{
				var aDialog = Device.TopDialog;
				if (aDialog != null)
				{
					yield return aDialog.Window.DecorView;
					yield break;
				}
				if (Activity != null)
					yield return Activity.Window.DecorView;
				foreach (var aOverlay in WindowManagerImpl.s_vOverlays)
					yield return aOverlay;
			}
		}

		static IEnumerable<View> Walk(View aView)
		{
			yield return aView;
			if (aView is ViewGroup aGroup && aView.Visibility != ViewStates.Gone)
				for (int i = 0; i < aGroup.ChildCount; i++)
					foreach (var v in Walk(aGroup.GetChildAt(i)))
						yield return v;
		}

		static string IdName(View aView)
		{
			if (aView.Id == -1 || aView.Id == 0)
				return null;
			return ResourceTable.NameOf("id", aView.Id);
		}

		static string TextOf(View aView)
		{
			switch (aView)
			{
				case Android.Widget.SearchView s: return s.Query;
				case AndroidX.AppCompat.Widget.SearchView s: return s.Query;
				case AndroidX.AppCompat.Widget.Toolbar t: return t.Title;
				case TextView t: return t.IsPassword && t.Text.Length > 0 ? new string('*', t.Text.Length) : t.Text;
				case DatePicker d: return d.DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				default: return null;
			}
		}

		/// <summary>The view named by an id name (or its text, description or a field's hint) on the top window.</summary>
		public View Find(string sName)
		{
			if (string.IsNullOrEmpty(sName))
				throw new HostException("Which view?");
			var vAll = Roots.SelectMany(Walk).ToList();
			var aFound = vAll.Where(v => IdName(v) == sName).OrderBy(v => v.IsShown ? 0 : 1).FirstOrDefault()
				?? vAll.Where(v => v.IsShown && IsNamed(v, sName)).FirstOrDefault()
				?? Menus.SelectMany(Items).FirstOrDefault(i => i.IsActionViewExpanded && IsNamed(i, sName))?.ActionView;
			return aFound ?? throw new HostException("No view '" + sName + "' on this screen.");
		}

		// A view's text, description or a field's hint names it; spaces and line breaks are written as _.
		static bool IsNamed(View aView, string sName)
		{
			string Plain(string s) => s?.Replace("\\n", "_").Replace('\n', '_').Replace(' ', '_');
			return string.Equals(Plain(TextOf(aView)), Plain(sName), StringComparison.OrdinalIgnoreCase)
				|| string.Equals(aView.ContentDescription, sName, StringComparison.OrdinalIgnoreCase)
				|| aView is TextView t && string.Equals(Plain(t.Hint), Plain(sName), StringComparison.OrdinalIgnoreCase);
		}

		// A form field's label: the first view after it (alone or in the component's row, or in the next nViews
		// views) that is what the command needs.
		static View Beside(View aLabel, Func<View, bool> fnWanted, int nViews = int.MaxValue)
		{
			if (!(aLabel is TextView) || aLabel.Parent is not ViewGroup aGroup)
				return null;
			int nLabel = aGroup.IndexOfChild(aLabel);
			return Enumerable.Range(nLabel + 1, Math.Min(nViews, aGroup.ChildCount - nLabel - 1)).Select(aGroup.GetChildAt).SelectMany(Walk).FirstOrDefault(v => v.IsShown && fnWanted(v));
		}

		// The view named in row N of a list on the top window (a row's button), or null.
		View InRow(string sName, string sPosition)
		{
			if (!int.TryParse(sPosition, NumberStyles.Integer, CultureInfo.InvariantCulture, out int nRow))
				return null;
			foreach (var aList in Roots.SelectMany(Walk).OfType<AdapterView>().Where(a => a.IsShown))
			{
				int nChild = nRow - aList.FirstVisiblePosition;
				if (nChild < 0 || nChild >= aList.ChildCount)
					continue;
				var aView = Walk(aList.GetChildAt(nChild)).FirstOrDefault(v => v.IsShown && (IdName(v) == sName || IsNamed(v, sName)));
				if (aView != null)
					return aView;
			}
			return null;
		}

		View FindUsable(string sName)
		{
			var aView = Find(sName);
			if (!aView.IsShown)
				throw new HostException("'" + sName + "' is not visible.");
			if (!aView.Enabled)
				throw new HostException("'" + sName + "' is disabled.");
			return aView;
		}

		void Tap(string sName, string sPosition)
		{
			// tap ID N: the view ID in row N of a list, else item N of the list ID
			var aView = sPosition == null ? FindUsable(sName) : InRow(sName, sPosition);
			if (aView == null)
			{
				Pick(sName, sPosition);
				return;
			}
			// a field's label: the icon button in its row (an IBAN helper, a bank search); a selector's label: its selector
			if (aView is TextView && !aView.HasOnClickListeners && (Beside(aView, v => v is ImageButton, 1) ?? Beside(aView, v => v is AbsSpinner)) is View aField)
				aView = aField;
			if (!aView.Enabled)
				throw new HostException("'" + sName + "' is disabled.");
			Activity?.OnUserInteraction();
			// a spinner's tap opens its choices: the host lists them (pick ID N sets one)
			if (aView is AbsSpinner aSpinner)
			{
				Messages.Add("choices: " + string.Join(", ", Enumerable.Range(0, aSpinner.Count).Select(i => i + " \"" + string.Join(" | ", Walk(aSpinner.Adapter.GetDropDownView(i, null, aSpinner)).Select(TextOf).Where(t => !string.IsNullOrEmpty(t))) + "\"")));
				aView.PerformClick();
				return;
			}
			// a tap lands on the innermost clickable view: the view itself or the first parent that takes clicks
			for (var v = aView; v != null; v = v.Parent as View)
			{
				if (v.Parent is AdapterView aList && !(v is AdapterView))
				{
					int nPosition = aList.IndexOfChild(v) + aList.FirstVisiblePosition;
					if (!v.HasOnClickListeners)
					{
						aList.PerformItemClick(v, nPosition, aList.GetItemIdAtPosition(nPosition));
						return;
					}
				}
				if (v.HasOnClickListeners || v is CompoundButton || v is AndroidX.AppCompat.Widget.Toolbar || v.Parent == null)
				{
					v.PerformClick();
					return;
				}
			}
		}

		void Hold(string sName, string sPosition)
		{
			var aView = FindUsable(sName);
			if (sPosition != null && aView is AdapterView aList)
			{
				int n = Position(aList.Count, sPosition);
				aList.PerformItemLongClick(aList.RowView(n), n, aList.GetItemIdAtPosition(n));
			}
			else
				aView.PerformLongClick();
		}

		void Type(string sName, string sText)
		{
			var aView = FindUsable(sName);
			switch (aView)
			{
				case Android.Widget.SearchView s: s.SetQuery(sText, false); break;
				case AndroidX.AppCompat.Widget.SearchView s: s.SetQuery(sText, false); break;
				case DatePicker d:
					var tDate = DateTime.ParseExact(sText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
					d.UpdateDate(tDate.Year, tDate.Month - 1, tDate.Day);
					break;
				case TextView t:
					// a form field's label: the field after it
					if (!t.Editable)
						t = Beside(t, v => v is TextView f && f.Editable) as TextView ?? t;
					if (!t.Editable)
						throw new HostException("'" + sName + "' is not an input field.");
					t.SetFocus(true);
					t.Text = sText;
					if (t is EditText e) e.SetSelection(e.Length());
					break;
				default: throw new HostException("'" + sName + "' takes no text.");
			}
		}

		void Enter(string sName)
		{
			var aView = FindUsable(sName);
			switch (aView)
			{
				case Android.Widget.SearchView s: s.SetQuery(s.Query, true); break;
				case AndroidX.AppCompat.Widget.SearchView s: s.SetQuery(s.Query, true); break;
				case TextView t: t.OnEditorAction(t.ImeOptions == 0 ? Android.Views.InputMethods.ImeAction.Done : t.ImeOptions); break;
				default: throw new HostException("'" + sName + "' has no action key.");
			}
		}

		void Check(string sName)
		{
			var aView = FindUsable(sName);
			if (aView is CompoundButton || aView is ICheckable)
			{
				if (aView is CompoundButton)
					aView.PerformClick();
				else
					((ICheckable)aView).Toggle();
				return;
			}
			throw new HostException("'" + sName + "' can't be checked.");
		}

		static int Position(int nCount, string sPosition)
		{
			if (!int.TryParse(sPosition, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0 || n >= nCount)
				throw new HostException("No item " + sPosition + " (there are " + nCount + ").");
			return n;
		}

		void Pick(string sName, string sPosition)
		{
			var aView = FindUsable(sName);
			// a form field's label: the selector after it
			if (aView is TextView && !(aView is AutoCompleteTextView))
				aView = Beside(aView, v => v is AdapterView || v is SeekBar || v is AndroidX.RecyclerView.Widget.RecyclerView || v is AndroidX.ViewPager.Widget.ViewPager) ?? aView;
			Activity?.OnUserInteraction();
			switch (aView)
			{
				case AbsSpinner s: s.SetSelection(Position(s.Count, sPosition)); break;
				case SeekBar b: b.Slide(Position(b.Max + 1, sPosition)); break;
				case AdapterView a:
					int n = Position(a.Count, sPosition);
					a.PerformItemClick(a.RowView(n), n, a.GetItemIdAtPosition(n));
					break;
				case AutoCompleteTextView t: t.PerformCompletion(Position(t.Adapter?.Count ?? 0, sPosition)); break;
				case AndroidX.RecyclerView.Widget.RecyclerView r:
					int nRow = Position(r.ChildCount, sPosition);
					r.GetChildAt(nRow).PerformClick();
					break;
				case AndroidX.ViewPager.Widget.ViewPager p: p.SetCurrentItem(Position(p.Adapter?.Count ?? 0, sPosition), false); break;
				default:
					if (!StandInPick.Pick(aView, sPosition))
						throw new HostException("'" + sName + "' has no items to pick.");
					break;
			}
		}

		void Refresh(string sName)
		{
			if (FindUsable(sName) is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout s)
				s.PerformRefresh();
			else
				throw new HostException("'" + sName + "' can't be refreshed.");
		}

		// The menus the user can reach now: an open context menu, the action mode, toolbars, the options menu.
		IEnumerable<Android.Views.Menu> Menus
		{
			get
			{
				if (Android.App.Activity.OpenMenu != null)
				{
					yield return Android.App.Activity.OpenMenu;
					yield break;
				}
				if (Android.App.Activity.CurrentActionMode is StandInActionMode aMode)
					yield return aMode.StandInMenu;
				foreach (var aView in Roots.SelectMany(Walk).Where(v => v.IsShown))
					foreach (var aMenu in StandInPick.MenusOf(aView))
						yield return aMenu;
				if (Activity?.OptionsMenu != null)
					yield return Activity.OptionsMenu;
			}
		}

		// a menu item is named by its id name or title; an expanded item's name stands for its action view (a search field)
		static bool IsNamed(MenuItem aItem, string sName) => ResourceTable.NameOf("id", aItem.ItemId) == sName || string.Equals(aItem.Title, sName, StringComparison.OrdinalIgnoreCase);

		static IEnumerable<MenuItem> Items(Android.Views.Menu aMenu) => aMenu.Items.SelectMany(i => new[] { i }.Concat(i.SubMenu is Android.Views.Menu s ? Items(s) : Enumerable.Empty<MenuItem>()));

		void Menu(string sName)
		{
			foreach (var aMenu in Menus.ToList())
			{
				var aItem = Items(aMenu).FirstOrDefault(i => i.IsVisible && IsNamed(i, sName));
				if (aItem == null)
					continue;
				if (!aItem.IsEnabled)
					throw new HostException("Menu item '" + sName + "' is disabled.");
				Activity?.OnUserInteraction();
				aMenu.Perform(aItem);
				return;
			}
			throw new HostException("No menu item '" + sName + "' here.");
		}

		void Back()
		{
			var aDialog = Device.TopDialog;
			if (aDialog != null)
			{
				aDialog.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
				aDialog.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
			}
			else if (Android.App.Activity.OpenMenu != null)
				Activity?.CloseContextMenu();
			else if (Android.App.Activity.CurrentActionMode != null)
				Android.App.Activity.CurrentActionMode.Finish();
			else if (Activity != null)
				ActivityStack.Back();
			else
				throw new HostException("No screen is open.");
		}

		//---------------------------------------------------------------------
		// The screen

		/// <summary>The current screen: the activity's view tree, an open dialog or menu, what waits for the user.</summary>
		public string Screen
		{
			get
			{
				var aText = new StringBuilder();
				if (Activity == null)
					aText.AppendLine("(no activity: the app is closed)");
				else
				{
					aText.AppendLine("== " + Activity.GetType().Name + (string.IsNullOrEmpty(Activity.Title) ? "" : " \"" + Activity.Title + "\"") + " ==");
					Print(aText, Activity.Window.DecorView, 0);
					foreach (var aOverlay in WindowManagerImpl.s_vOverlays)
						Print(aText, aOverlay, 0);
					var aOptions = Activity.OptionsMenu;
					if (aOptions != null && aOptions.Size() > 0)
						aText.AppendLine("options menu: " + MenuLine(aOptions));
				}
				foreach (var aDialog in Device.Dialogs)
				{
					aText.AppendLine("== dialog" + (string.IsNullOrEmpty(aDialog.Title) ? "" : " \"" + aDialog.Title + "\"") + " ==");
					Print(aText, aDialog.Window.DecorView, 0);
				}
				if (Android.App.Activity.OpenMenu is Android.Views.Menu aOpen)
					aText.AppendLine("== menu" + (aOpen.HeaderTitle == null ? "" : " \"" + aOpen.HeaderTitle + "\"") + " == " + MenuLine(aOpen));
				if (Android.App.Activity.CurrentActionMode is StandInActionMode aMode)
					aText.AppendLine("== action mode" + (aMode.Title == null ? "" : " \"" + aMode.Title + "\"") + " == " + MenuLine(aMode.StandInMenu));
				if (Device.PendingRequest != null)
					aText.AppendLine(Device.PendingRequest.IsCamera ? "(the camera waits for a picture: camera PATH)" : "(a document picker waits: file PATH)");
				return aText.ToString().TrimEnd();
			}
		}

		static string MenuLine(Android.Views.Menu aMenu)
			=> string.Join(", ", Items(aMenu).Where(i => i.IsVisible).Select(i => (ResourceTable.NameOf("id", i.ItemId) ?? "-") + " \"" + i.Title + "\"" + (i.IsEnabled ? "" : " [disabled]") + (i.IsChecked ? " [x]" : "")));

		static string Line(View aView)
		{
			var aLine = new StringBuilder();
			aLine.Append(IdName(aView) ?? "-").Append(' ').Append(aView.GetType().Name);
			string sText = TextOf(aView);
			if (!string.IsNullOrEmpty(sText))
				aLine.Append(" \"").Append(sText.Replace("\n", "\\n")).Append('"');
			if (aView is TextView t && string.IsNullOrEmpty(t.Text) && !string.IsNullOrEmpty(t.Hint))
				aLine.Append(" hint \"").Append(t.Hint).Append('"');
			else if (string.IsNullOrEmpty(sText) && !string.IsNullOrEmpty(aView.ContentDescription))
				aLine.Append(" description \"").Append(aView.ContentDescription).Append('"');
			if (aView is ICheckable c)
				aLine.Append(c.Checked ? " [x]" : " [ ]");
			if (aView is ProgressBar p && !p.Indeterminate)
				aLine.Append(" ").Append(p.Progress).Append('/').Append(p.Max);
			if (!aView.Enabled)
				aLine.Append(" [disabled]");
			if (aView.Visibility == ViewStates.Invisible)
				aLine.Append(" [invisible]");
			if (aView.Selected || aView.Activated)
				aLine.Append(" [selected]");
			if (aView is AbsSpinner s)
				aLine.Append(" selected ").Append(s.SelectedItemPosition).Append(" of ").Append(s.Count);
			else if (aView is AdapterView a)
				aLine.Append(" (").Append(a.Count).Append(" items)");
			if (aView.Error() is string sError)
				aLine.Append(" error \"").Append(sError).Append('"');
			return aLine.ToString();
		}

		static void Print(StringBuilder aText, View aView, int nDepth)
		{
			if (aView.Visibility == ViewStates.Gone)
				return;
			bool fShown = IdName(aView) != null || !(aView is ViewGroup) || aView is AdapterView || TextOf(aView) != null || aView is ICheckable;
			if (fShown)
				aText.Append(new string(' ', nDepth * 2)).AppendLine(Line(aView));
			// a toolbar's or drawer's menu items
			foreach (var aMenu in StandInPick.MenusOf(aView).Where(m => m != null && m.Size() > 0))
				aText.Append(new string(' ', nDepth * 2 + 2)).AppendLine("menu: " + MenuLine(aMenu));
			if (aView is AdapterView aList)
			{
				for (int i = 0; i < aList.ChildCount; i++)
				{
					var aRow = aList.GetChildAt(i);
					string sRow = string.Join(" | ", Walk(aRow).Where(v => v.IsShown || !v.IsAttachedToWindow).Select(TextOf).Where(s => !string.IsNullOrEmpty(s)));
					string sChecked = aRow is ICheckable rc ? (rc.Checked ? "[x] " : "[ ] ") : aRow.Activated ? "[x] " : "";
					aText.Append(new string(' ', nDepth * 2 + 2)).Append(aList is AbsSpinner s ? s.SelectedItemPosition : i + aList.FirstVisiblePosition).Append(": ").Append(sChecked).AppendLine(sRow);
				}
				return;
			}
			if (aView is ViewGroup aGroup)
				for (int i = 0; i < aGroup.ChildCount; i++)
					Print(aText, aGroup.GetChildAt(i), fShown ? nDepth + 1 : nDepth);
		}
	}

	static class ViewExtensions
	{
		internal static string Error(this View aView) => (aView as TextView)?.Error;
	}
}
