using System;
using Android.Views;
using Android.Widget;

namespace Galvira.Forms
{
	/// <summary>
	/// The Android views that component factories build their components from.
	/// </summary>
	public class FormComponentFactoryImpl
	{
		/// <summary>
		/// A row of views that make one component, e.g. an icon, a text field and an accessory
		/// button; it is added to the form when it is created.
		/// </summary>
		public class Compound
		{
			private FormPanelImpl m_aPanel;
			private LinearLayout m_aLayout;

			public Compound(FormPanelImpl aPanel)
			{
				m_aPanel = aPanel;
				m_aLayout = new LinearLayout(aPanel.Activity);
				m_aLayout.Orientation = Android.Widget.Orientation.Horizontal;
				m_aLayout.BaselineAligned = false;
				m_aLayout.LayoutParameters = aPanel.FormCreateLayoutParams();
				aPanel.FormAddView(m_aLayout);
			}

			public View CompoundView
			{
				get { return m_aLayout; }
			}

			/// <summary>
			/// Layout parameters for an element nWidthDP wide (0: the rest of the row).
			/// </summary>
			public LinearLayout.LayoutParams CreateElementLayoutParams(int nWidthDP)
			{
				int nWidth = nWidthDP > 0 ? BotUtil.Bot.ScaleDP(m_aPanel.Activity, nWidthDP) : 0;
				LinearLayout.LayoutParams oLayoutParams = new LinearLayout.LayoutParams(nWidth, ViewGroup.LayoutParams.WrapContent);
				if (nWidthDP == 0)
					oLayoutParams.Weight = 1;
				oLayoutParams.Gravity = GravityFlags.CenterVertical;
				return oLayoutParams;
			}

			public void AddElement(View aView)
			{
				m_aLayout.AddView(aView);
			}

			public EditText AddEditText()
			{
				EditText aEditText = new EditText(m_aPanel.Activity);
				aEditText.LayoutParameters = CreateElementLayoutParams(0);
				AddElement(aEditText);
				return aEditText;
			}

			public ImageButton AddAccessoryButton(int nImageResID)
			{
				ImageButton aButton = new ImageButton(m_aPanel.Activity);
				aButton.LayoutParameters = CreateElementLayoutParams(FormPanelImpl.ACCESSORYWIDTH_DEFAULT);
				aButton.SetImageResource(nImageResID);
				aButton.SetScaleType(ImageView.ScaleType.Center);
				AddElement(aButton);
				return aButton;
			}
		}

		protected Compound CreateCompound(FormPanelImpl aPanel)
		{
			return new Compound(aPanel);
		}

		protected Spinner CreateSpinner(FormPanelImpl aPanel)
		{
			return new Spinner(aPanel.Activity);
		}

		protected EditText CreateEditText(FormPanelImpl aPanel)
		{
			return new EditText(aPanel.Activity);
		}

		protected AutoCompleteTextView CreateAutoCompleteTextView(FormPanelImpl aPanel, Compound aCompound)
		{
			AutoCompleteTextView aTextView = new AutoCompleteTextView(aPanel.Activity);
			aTextView.SetMinimumHeight(aPanel.RowHeight);
			return aTextView;
		}
	}
}
