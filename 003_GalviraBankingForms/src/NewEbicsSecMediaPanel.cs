/*
 * Lets the user pick the EBICS security medium type and copies that choice to and from the
 * wizard's EbicsSecMediaType. The constructor builds two parallel lists, labels and enum values,
 * which OnFormCreate passes to the selector. Void and File are always offered. SmartCard is
 * offered only when NewWizard.SupportsSmartCards() returns true at construction.
 */
using System;
using System.Collections.Generic;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.EBICS;

namespace Galvira.BankingForms {
internal sealed class NewEbicsSecMediaPanel : BankingPanelImpl {

	private Boolean m_fSupportsSmartCards;
	/// <summary>
	/// Index i of this list labels index i of m_vnSecMediaTypeValues, so each label and its value
	/// must be added together.
	/// </summary>
	private List<String> m_vsSecMediaTypeStrings;
	private List<Object> m_vnSecMediaTypeValues;
	private FormSelectorComponent m_aSecMediaTypeSelectorComp;

	public NewEbicsSecMediaPanel(Model aModel)
		: base(aModel) {
		m_fSupportsSmartCards = NewWizard.SupportsSmartCards();
		m_vsSecMediaTypeStrings = new List<String>();
		m_vnSecMediaTypeValues = new List<Object>();
		m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeVoid"));
		m_vnSecMediaTypeValues.Add(EbicsSecurityMediumType.Void);
		m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeFile"));
		m_vnSecMediaTypeValues.Add(EbicsSecurityMediumType.File);
		if (m_fSupportsSmartCards) {
			m_vsSecMediaTypeStrings.Add(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeSmartCard"));
			m_vnSecMediaTypeValues.Add(EbicsSecurityMediumType.SmartCard);
		}
	}

	public override FormWizardButton FormWizardRightButton => FormWizardButton.Finish;

	protected override void OnFormCreate() {
		AddHeader(Txt.Get("NewEbicsSecMediaPanel_Heading"));
		AddSmallText(Txt.Get("NewEbicsSecMediaPanel_BodyText"));
		m_aSecMediaTypeSelectorComp = AddSelectorComponent(Txt.Get("NewEbicsSecMediaPanel_SecMediaTypeSelectorLabel"));
		// The arrays become label/value pairs in the order they were added: Void, File, then
		// SmartCard if supported.
		m_aSecMediaTypeSelectorComp.SetItems(m_vsSecMediaTypeStrings.ToArray(), m_vnSecMediaTypeValues.ToArray());
		m_aSecMediaTypeSelectorComp.Mandatory = true;
	}

	protected override void OnFormFillIn(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		m_aSecMediaTypeSelectorComp.SelectedObject = aWiz.EbicsSecMediaType;
	}

	protected override void OnFormReadOut(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		// Every value given to SetItems is an EbicsSecurityMediumType, so this unboxing cast
		// matches what the selector holds.
		aWiz.EbicsSecMediaType = (EbicsSecurityMediumType)m_aSecMediaTypeSelectorComp.SelectedObject;
	}

}

}
