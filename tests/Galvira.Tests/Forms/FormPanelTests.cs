using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Galvira.Forms;
using Xunit;

namespace Galvira.Tests.Forms
{
	[Collection("Device")]
	public class FormPanelTests
	{
		sealed class PayeeForm : FormPanelImpl
		{
			public FormSelectorComponent KindComp;
			public int nSelections;

			protected override void OnFormCreate()
			{
				KindComp = AddSelectorComponent("Kind");
				KindComp.NullChoiceText = "Any";
				KindComp.SetItems(new[] { new FormSelectorItem("P", "Payee"), new FormSelectorItem("D", "Debtor") });
				KindComp.ItemSelected += (s, e) => nSelections++;
			}

			protected override void OnFormFillIn(object aObject)
			{
			}
		}

		// The form in a FormActivity over a screen of the app, as Payments shows its forms.
		static void ShowForm(FormPanelImpl aForm, FormMode nMode)
		{
			Device.Reset(Path.Combine(Path.GetTempPath(), "galvira-forms-" + Guid.NewGuid().ToString("N")));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(AppContext.BaseDirectory, "Assets"));
			Context aContext = Application.Context;
			aContext.StartActivity(new Intent(aContext, typeof(Activity)).AddFlags(ActivityFlags.NewTask));
			Device.Pump();
			FormActivity.ShowForm(Device.TopActivity, 1, aForm, null, "Payee", nMode);
			Device.Pump();
		}

		[Fact]
		public void SelectorSelectsTheObjectOfTheItemThePersonPicks()
		{
			var aForm = new PayeeForm();
			ShowForm(aForm, FormMode.EditOkCancel);
			Spinner aSpinner = ((FormSelectorComponentImpl)aForm.KindComp).Spinner;
			// an optional selector leads with its null choice
			Assert.Equal("Any", ((TextView)aSpinner.SelectedView.FindViewById(Android.Resource.Id.Text1)).Text);
			Assert.Null(aForm.KindComp.SelectedObject);

			int nSelections = aForm.nSelections;
			aSpinner.SetSelection(2);
			Device.Pump();
			Assert.Equal("D", aForm.KindComp.SelectedObject);
			Assert.Equal("Debtor", aForm.KindComp.Text);
			Assert.Equal(nSelections + 1, aForm.nSelections);

			aForm.KindComp.SelectedObject = "P";
			Assert.Equal(1, aSpinner.SelectedItemPosition);
			Assert.Equal(-1, aForm.KindComp.FindObject("X"));
		}
	}
}
