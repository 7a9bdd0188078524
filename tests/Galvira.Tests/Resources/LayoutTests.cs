using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Xunit;

namespace Galvira.Tests.Resources
{
	public class LayoutTests
	{
		static readonly XNamespace ANDROID = "http://schemas.android.com/apk/res/android";

		public static IEnumerable<object[]> Layouts() =>
			typeof(Galvira.Resource.Layout).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => new object[] { f.Name });

		// Each layout the program inflates builds, and each view id it names is found in the built tree.
		[Theory]
		[MemberData(nameof(Layouts))]
		public void LayoutInflatesWithItsViews(string sLayout)
		{
			string sDir = Path.Combine(AppContext.BaseDirectory, "Resources");
			Device.Reset();
			Device.RegisterResources(typeof(Galvira.Resource), sDir, Path.Combine(AppContext.BaseDirectory, "Assets"));
			var aContext = Android.App.Application.Context;
			int nLayout = (int)typeof(Galvira.Resource.Layout).GetField(sLayout).GetValue(null);

			var aParent = new FrameLayout(aContext);
			LayoutInflater.From(aContext).Inflate(nLayout, aParent, true);

			string sFile = Path.Combine(sDir, "layout", sLayout + ".xml");
			if (!File.Exists(sFile)) // a layout alias of values/layouts.xml
				sFile = Path.Combine(sDir, "layout", XDocument.Load(Path.Combine(sDir, "values", "layouts.xml")).Root.Elements()
					.Single(e => (string)e.Attribute("name") == sLayout).Value.Substring("@layout/".Length) + ".xml");
			var aXml = XDocument.Load(sFile);
			foreach (var aId in aXml.Descendants().Attributes(ANDROID + "id").Where(a => a.Value.StartsWith("@+id/"))) {
				var aField = typeof(Galvira.Resource.Id).GetField(aId.Value.Substring(5));
				Assert.NotNull(aParent.FindViewById((int)aField.GetValue(null)));
			}
		}
	}
}
