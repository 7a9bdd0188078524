// Stand-in for the Android platform: LayoutInflater. It builds views from the app's Resources/layout/*.xml:
// tag -> view class (framework names, AndroidX/Material/Support names, the app's own views by reflection with
// their (Context, IAttributeSet) constructor), <include>, <merge>, <fragment>; the framework's simple layouts
// (simple_list_item_1, ...) are built in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	public abstract class LayoutInflater : Java.Lang.Object
	{
		protected LayoutInflater(Context aContext) { Context = aContext; }

		public Context Context { get; }

		public static LayoutInflater From(Context aContext) => new StandInLayoutInflater(aContext);

		public View Inflate(int nResource, ViewGroup aRoot) => Inflate(nResource, aRoot, aRoot != null);

		public View Inflate(int nResource, ViewGroup aRoot, bool fAttachToRoot)
		{
			var aBuiltIn = FrameworkLayouts.Build(Context, nResource);
			XElement aElement;
			if (aBuiltIn != null)
				return Place(aBuiltIn, null, aRoot, fAttachToRoot);
			string sFile = ResourceTable.FileOf("layout", nResource)
				?? throw new Android.Content.Res.Resources.NotFoundException("Layout resource ID #0x" + nResource.ToString("x") + " (" + (ResourceTable.NameOf("layout", nResource) ?? "unknown") + ")");
			aElement = XDocument.Load(sFile).Root;
			return Inflate(aElement, aRoot, fAttachToRoot);
		}

		View Inflate(XElement aElement, ViewGroup aRoot, bool fAttachToRoot)
		{
			if (aElement.Name.LocalName == "merge")
			{
				if (aRoot == null || !fAttachToRoot)
					throw new Android.Views.InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(aElement, aRoot);
				return aRoot;
			}
			var aView = CreateView(aElement, aRoot);
			if (aView is ViewGroup aGroup)
				InflateChildren(aElement, aGroup);
			aView.FinishInflate();
			return Place(aView, new XmlAttributeSet(aElement), aRoot, fAttachToRoot);
		}

		static View Place(View aView, XmlAttributeSet aAttrs, ViewGroup aRoot, bool fAttachToRoot)
		{
			if (aRoot == null)
				return aView;
			var aParams = aAttrs != null ? aRoot.GenerateLayoutParams(aAttrs) : aView.LayoutParameters ?? aRoot.GenerateLayoutParams(null);
			if (!fAttachToRoot)
			{
				aView.LayoutParameters = aParams;
				return aView;
			}
			aRoot.AddView(aView, aParams);
			return aRoot;
		}

		void InflateChildren(XElement aParentElement, ViewGroup aParent)
		{
			foreach (var aElement in aParentElement.Elements())
			{
				switch (aElement.Name.LocalName)
				{
					case "requestFocus":
					case "tag":
						continue;
					case "include":
						Include(aElement, aParent);
						continue;
					case "fragment":
					case "androidx.fragment.app.FragmentContainerView":
						if (InflateFragment(aElement, aParent))
							continue;
						break;
				}
				var aView = CreateView(aElement, aParent);
				if (aView is ViewGroup aGroup)
					InflateChildren(aElement, aGroup);
				aView.FinishInflate();
				aParent.AddView(aView, aParent.GenerateLayoutParams(new XmlAttributeSet(aElement)));
			}
		}

		void Include(XElement aElement, ViewGroup aParent)
		{
			var aXml = new XmlAttributeSet(aElement);
			int nLayout = ResourceTable.IdOfReference((string)aElement.Attribute("layout"));
			int nBefore = aParent.ChildCount;
			var aBuiltIn = FrameworkLayouts.Build(Context, nLayout);
			if (aBuiltIn != null)
				aParent.AddView(aBuiltIn);
			else
			{
				string sFile = ResourceTable.FileOf("layout", nLayout) ?? throw new Android.Views.InflateException("You must specify a valid layout reference in <include>: " + (string)aElement.Attribute("layout"));
				var aRoot = XDocument.Load(sFile).Root;
				if (aRoot.Name.LocalName == "merge")
				{
					InflateChildren(aRoot, aParent);
					return;
				}
				var aView = CreateView(aRoot, aParent);
				if (aView is ViewGroup aGroup)
					InflateChildren(aRoot, aGroup);
				aView.FinishInflate();
				var aParams = aXml.ValueOf("layout_width") != null ? aParent.GenerateLayoutParams(aXml) : aParent.GenerateLayoutParams(new XmlAttributeSet(aRoot));
				aParent.AddView(aView, aParams);
			}
			var aIncluded = aParent.GetChildAt(nBefore);
			string sId = aXml.ValueOf("id");
			if (sId != null) aIncluded.Id = ResourceTable.IdOfReference(sId);
			string sVisibility = aXml.ValueOf("visibility");
			if (sVisibility != null) aIncluded.Visibility = sVisibility == "gone" ? ViewStates.Gone : sVisibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
		}

		bool InflateFragment(XElement aElement, ViewGroup aParent)
		{
			var aXml = new XmlAttributeSet(aElement);
			string sClass = aXml.ValueOf("name") ?? (string)aElement.Attribute("class");
			var tFragment = sClass == null ? null : ViewTypes.FindAny(sClass);
			if (tFragment == null || !(Context is AndroidX.Fragment.App.FragmentActivity aActivity))
				return false;
			var aContainer = new FrameLayout(Context, aXml);
			aParent.AddView(aContainer, aParent.GenerateLayoutParams(aXml));
			if (aContainer.Id == -1)
				aContainer.Id = ResourceTable.IdForNewName("fragment_" + aParent.ChildCount);
			var aFragment = (AndroidX.Fragment.App.Fragment)Activator.CreateInstance(tFragment);
			aActivity.SupportFragmentManager.AddFromLayout(aFragment, aContainer, aXml.ValueOf("tag"));
			return true;
		}

		/// <summary>Create the view for one element with its (Context, IAttributeSet) constructor.</summary>
		protected View CreateView(XElement aElement, ViewGroup aParent)
		{
			string sTag = aElement.Name.LocalName;
			if (sTag == "view")
				sTag = (string)aElement.Attribute("class");
			var tView = ViewTypes.Find(sTag) ?? throw new Android.Views.InflateException("Binary XML file: Error inflating class " + sTag);
			var aAttrs = new XmlAttributeSet(aElement);
			try
			{
				var aCtor = tView.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
				if (aCtor != null)
					return (View)aCtor.Invoke(new object[] { Context, aAttrs });
				return (View)Activator.CreateInstance(tView, Context);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}

	internal sealed class StandInLayoutInflater : LayoutInflater
	{
		public StandInLayoutInflater(Context aContext) : base(aContext) { }
	}

	public class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string sMessage) : base(sMessage) { }
	}
}

namespace Android.StandIn
{
	/// <summary>Finds the class of a layout tag: framework views, AndroidX/Material/Support names, the app's views.</summary>
	internal static class ViewTypes
	{
		static Dictionary<string, Type> s_vTypes;
		static readonly string[] s_vsFrameworkPrefixes = { "android.widget.", "android.views.", "android.webkit.", "android.app." };

		internal static void Reset() => s_vTypes = null;

		static Dictionary<string, Type> Types
		{
			get
			{
				if (s_vTypes != null)
					return s_vTypes;
				var vTypes = new Dictionary<string, Type>();
				var vAssemblies = new List<Assembly> { typeof(Android.Views.View).Assembly };
				if (ResourceTable.AppAssembly != null)
					vAssemblies.Add(ResourceTable.AppAssembly);
				foreach (var aLoaded in AppDomain.CurrentDomain.GetAssemblies())
					if (!vAssemblies.Contains(aLoaded) && aLoaded.GetReferencedAssemblies().Any(a => a.Name == "Mono.Android"))
						vAssemblies.Add(aLoaded);
				foreach (var aAssembly in vAssemblies)
				{
					Type[] vAll;
					try { vAll = aAssembly.GetTypes(); } catch (ReflectionTypeLoadException e) { vAll = e.Types.Where(t => t != null).ToArray(); }
					foreach (var t in vAll)
					{
						if (t.IsAbstract && !t.IsSealed || t.IsGenericTypeDefinition || t.FullName == null)
							continue;
						if (!typeof(Android.Views.View).IsAssignableFrom(t) && !typeof(AndroidX.Fragment.App.Fragment).IsAssignableFrom(t))
							continue;
						string sName = t.FullName.Replace('+', '.').ToLowerInvariant();
						vTypes.TryAdd(sName, t);
						if (sName.StartsWith("google.android.material."))
							vTypes.TryAdd("com." + sName, t);
						var aRegister = t.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false);
						if (aRegister != null)
							vTypes.TryAdd(aRegister.Name.Replace('/', '.').ToLowerInvariant(), t);
					}
				}
				return s_vTypes = vTypes;
			}
		}

		internal static Type Find(string sTag)
		{
			if (string.IsNullOrEmpty(sTag))
				return null;
			var vTypes = Types;
			if (!sTag.Contains('.'))
			{
				foreach (string sPrefix in s_vsFrameworkPrefixes)
					if (vTypes.TryGetValue(sPrefix + sTag.ToLowerInvariant(), out var t) && typeof(Android.Views.View).IsAssignableFrom(t))
						return t;
				return null;
			}
			string sName = sTag.ToLowerInvariant();
			// Java's android.view package is Xamarin's Android.Views namespace
			if (sName.StartsWith("android.view."))
				sName = "android.views." + sName.Substring(13);
			return vTypes.TryGetValue(sName, out var tView) ? tView : null;
		}

		internal static Type FindAny(string sName) => Find(sName);
	}

	/// <summary>The framework's own simple layouts (android.R.layout.*).</summary>
	internal static class FrameworkLayouts
	{
		internal static Android.Views.View Build(Context aContext, int nLayout)
		{
			switch (nLayout)
			{
				case Android.Resource.Layout.SimpleListItem1:
				case Android.Resource.Layout.SimpleSpinnerItem:
				case Android.Resource.Layout.SimpleSpinnerDropDownItem:
				case Android.Resource.Layout.SimpleDropDownItem1Line:
				case Android.Resource.Layout.SelectDialogItem:
					return new TextView(aContext) { Id = Android.Resource.Id.Text1 };
				case Android.Resource.Layout.SimpleListItemChecked:
				case Android.Resource.Layout.SimpleListItemSingleChoice:
				case Android.Resource.Layout.SimpleListItemMultipleChoice:
				case Android.Resource.Layout.SelectDialogSingleChoice:
				case Android.Resource.Layout.SelectDialogMultiChoice:
					return new CheckedTextView(aContext) { Id = Android.Resource.Id.Text1 };
				case Android.Resource.Layout.SimpleListItem2:
				case Android.Resource.Layout.ActivityListItem:
					var aTwoLine = new TwoLineListItem(aContext);
					if (nLayout == Android.Resource.Layout.ActivityListItem)
						aTwoLine.AddView(new ImageView(aContext) { Id = Android.Resource.Id.Icon });
					aTwoLine.AddView(new TextView(aContext) { Id = Android.Resource.Id.Text1 });
					aTwoLine.AddView(new TextView(aContext) { Id = Android.Resource.Id.Text2 });
					return aTwoLine;
				default:
					return null;
			}
		}
	}
}
