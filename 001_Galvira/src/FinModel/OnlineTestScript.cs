/*
 * Shows a fixed series of credential and selection prompts on the docket, with no bank contact
 * involved, so the input dialogs can be checked by hand. Each prompt is built from a fresh
 * OnlineCredential, mostly through _CreateCredential, and passed to Docket.GetCredential; the
 * returned input is never used.
 */
using System;

using Galvira.Util;
using Galvira.FinTS;

namespace Galvira.FinModel
	{
	//==========================
	// Class OnlineTestScript
	//==========================

	/// <summary>
	/// Class to run a test of the credential input dialogs.
	/// </summary>
	public class OnlineTestScript : OnlineScript
	{
	/// <summary>
	/// Base64 text that the photoTAN step turns into bytes and hands over as the matrix-code
	/// challenge.
	/// </summary>
	private const string IMAGE =
"iVBORw0KGgoAAAANSUhEUgAAANYAAADWCAYAAACt43wuAAAM1klEQVR42u2drVIdWRSFEYgIBCLiCh4g"+
"AhHBgyEiIvBIHiECwSNERI7NO0RERCARyJ7c1FA1lUkzs4Zv9enb+RZ1qmYucHrnnLtq373YP0eTEALH"+
"kUcghMQSQmIJIbGEEBJLCIklhMQSQkgsISSWEBJLCCGxhJBYQkgsIcQAYt3f309XV1fTxcXF9OrVq+no"+
"6MjlOqh1fn4+vXv3bvr69es6iHV3dzftdjsvx7WJdXp6Ot3e3o4l1p5UXoZri+ul5Dp6yce/s7MzL8G1"+
"Wc/17du35Ym1j6m8ANeW1+Xl5fLE2gsVHr5r64LG4sQ6Pj728F2bX4sTy0N3SSyJ5XJJLJdLYrlcEkti"+
"uVybItZeRby+vp4eHh7M0BSL4vHxcbq5uZlOTk62R6w9qYQYiT25NkcsPZVYg+faHLGEWAMklhASS2IJ"+
"ibVJYv3xxzSdne3tmqbdbpo+ffqXb8z+QvqA0M7vX2ffv76fyrT7/vVp+oQ+dnb/mY3Sn0/tnNt/9vXy"+
"tUisEE+H+7T2h/zsN2Z/IX1AaOdfb6anr/2binzs7P4zG6U/n9o5t//s6+VrkVixPf9cz35j9hfSB6QH"+
"/s8v8rGz+89slP58aufc/rOvl69FYumx9Fh6rHXEWPtDfTrcjx//5Ruzv5A+II+x9m+ipzfTx+kj+tjZ"+
"/Wc2Sn8+tXNu/9nXy9cisYRQFeQNxNShVA2DDErVsLo6mtoZqnyx+jp3L4z4KrGw2CKMsdJYJ445wtii"+
"HmumdoYxUxzLzt0LE8pKLE7tyVTBVJ2LVbJQDauro6mdocoXq69z98KIrxJLj6XH0mMtHGMh6lCqhkEG"+
"pWpYXR1N7QxVvlh9nbsXRnyVWEKoCq6YWHFOWqqGQapjrHpBOXupChe/DuUcpvcrscqI/8KfxhZQDBfH"+
"EFAGRBrTxK9DGRzp/UqstotPc9JSNQxSHWPVC8rZS1W4+HUo5zC9X4mlx9Jj6bEOM8aKctJSNQxSHWPV"+
"C8rZS1W4+HUo5zC9X4klhKrgCgyE1La2ysfJamFOHZXrSKmFqQoKJYOm5yCxoNilHTNxQUqYoUBljlCx"+
"VxpTQqk16TlILEhta6t8nKwW5tRRuY6UWpiqoFAyaF6RrcfSY+mx9FiVGAtQ29oqHyerhTl1VK4jpRam"+
"KiiUDJqeg8QSQlWwkN2+sn50ccVr2yCqojnN/YPUXfLvl6qCSYi1su4+cf1Q2yCqPizNpIBiZQrGWLFh"+
"6+pHF1e89hvkMRXNae4fpO5iH+1UBfVYeiw91ipirDX1o4srXtsGURXNae4fpO6SMZaqoBCqgoM9FjS9"+
"YpBYhaltlJ1Yn8M0h3PUdBWJlX00p7oftbsBUbELZSfWNSrNiBnVq15iZWIS1a+v37+OUdsoO7E+h2kO"+
"56jpKhJLj6XH0mMtGmMR0ysGiVWY2kbZifU5THM4R01XkVhCqAriBlIpclhu4ahZvdQMZagi+FBUQYlF"+
"faZuTw4cNfmQmkgJ1VcdSowlsSgVqD3rdtSsXmqGMlQRfCiqoMTSY+mx9FjLxlhEihyWWzhqVi81Qxmq"+
"CD4UVVBiCaEquAIDoT57lBqWqoJYriPVV5A657Iq21YRJRbUtYiKLdIYC8scobo0UedcjnHbMZnEgvrs"+
"UWpYqgpiuY5UX0HqnMuqbD23UI+lx9Jj6bEW6yvY7jf4XIyVqIJYriPVV5A657Iq21YRJZYQqoILThuh"+
"1CRI5YvFtkGVvKP6+2E5ipAsKLGgz/jtmCkOXQbVRY3qloRlfEBBlsSCVKm2yheLbYMqeUf198NyFCFZ"+
"UGLpsfRYeqwFp41QahKk8sVi26BK3lH9/bAcRUgWlFhCqAryFcTtSltKRaxPOaHsgSp/MVWTOh9VwTAW"+
"KdctUTFZvWc8ZQ9UR4XFiNT5GGOF6lm50pZSEetTTih7oMpfTNWkzkdVUI+lx9JjLRpjNWcHU7l2w6ac"+
"UPZAlb+Yqkmdj6qgEKqCy3ksqjJ31CzgcJ9YBS2rdpQ9wyq7rSDOYgWs29CwIIixvx0DUfYMq5OzHitT"+
"t7D+eMNkO8b+tmpH2TOsstsKYj2WHkuPtWiMhVTmjpoFHO4Tq6Bl1Y6yZ1hltxXEQqgKrpdYVL/BQblw"+
"oyp5oePE7KdyLyUWBap706DMglF1UdBxYvZTmSwSizsZpt/goFy4UZW80HFi9lO5lxJLj6XH0mOtPMYi"+
"+g0OyoUbVckLHSdmP5V7KbGEUBVczkCsYhSamlEX86CZxfHPD8rli9XL8vk40ZEKCspdl9oxFmbnoMyI"+
"OBYsn48ziCkZq9wnsK0KYnYOyuWL1cv6+eix9Fh6LD3WUjOI2zN562IeNLM4/vlBuXyxelk+H1VBIVQF"+
"lyPWsMrW8pSQ/gEx8mK90tlcwTHEGlYnVO653j8gJlir142ZeTGGWMMqW8tTQvoHxMiL9UpncwX1WHos"+
"PdamYqwhla3lKSH9A2LkxXqls7mCqoJCVXC9xBrUxy/eB1IFh6mXg/oHxucgsSADB3VFiveBYqxhseCg"+
"bkzxOUgsyMBBffzifSBVcJh6Oah/YHwOEkuPpcfSY607xhrQxy/eB1IFh6mXg/oHxucgsVQFhargaokV"+
"V5JSfe1SNSzdn1Ln0hQ/Sr1sq46QGukMYijmwLoEpbFFuj8V66QJE1Qs2I7hoNjOiY6QSob1tUvVsPhg"+
"IXUuTfGj1Mu26gipkc4g1mPpsfRYy8ZYUSUp1dcuVcP+R4yFqHNpih+lXrZVR0iNdAaxEKqCC/8dK+kj"+
"V54GUlfPoMrZeJ92DmS7T6OqYDfzot1bvR6LQHVI8T7tjJJ21ytjrG6uYHsaSF09gypn433aOZDtPo2q"+
"gnosPZYe6+ByBdvTQOrqGVQ5G+/TzoFs92lUFVQVFKqC6502Qk0VGaR6tVVQbIpKej7lqS6UWvvbEyue"+
"HFie6IjFBOWYEutJn55PuUc+Ffv+9sSKZ92WZxBjKlZZBcWmqKTnU57qQqm1eiw9lh5Lj9WJsaJZt+UZ"+
"xJiKVVZBsSkq6fmUp7pQaq2qoBCqguslFtYfD8q1W1v/vXYuHzVtJL5fZxB3gXUbgjIX1tbNqJ0ZQfVu"+
"j+/XiY5tFw/1x4Ny7dbWf6+dy0dNG4nv1xnEeiw9lh7rIGMspD8elGu3tv577Vw+atpIfL/OIBZCVXC8"+
"gVROXbg/1h+P6ptXVsnaFdnDcholFvMhn5qsiHUboroQlWOOdn3bsAwRicXIUtQsYKw/HtU3r62SlSuy"+
"h+U0Siw9lh5Lj7VsjEXk1IX7Y/3xqL55ZZWsXZE9LKdRYgmhKogbiFXyQjN8R/U5HDbDF5IXKZUPe8Dv"+
"TiysLgqaiDiqa9SwiYhQsEbFTNgDfndiYZW80AzfUX0Oh83wxfr1MSof9gA9lh5Lj6XHqsRYSCUvNMN3"+
"VJ/DYTN8IXmRUvmwB6gKCqEquJgqiFXyUmrYqNzCVLQrq3ztPoTY/RpjdXuQY7HFqEyNNAQqx0ztrk7Y"+
"/aoKdqdmYGrYqNzCVLQrq3ztPoTY/eqx9Fh6LD3WYqogVslLqWGjcgtT0a6s8rX7EGL3qyoohKrgYgZi"+
"0z3CB1AVwanaSaltWEVwe6oIdMH2FQyB9UoPH0DVV6WxIxW7YPVV7R7t0AXbpSneH5ruET6AqghO1U5K"+
"bcMqgttTRbDcP/sK6rH0WHqsNcRYyHSP8AFURXCqdlJqG1YR3J4qAl2wfQWFUBVcMbFSNS9V56icvWf+"+
"bodU/kL7t/siYiqoxCoTK42N0liHyoCYM5+qo4L2b3eZwmJKiVUmVqrmpeoclbM3e+BQ5S+0f7svIqaC"+
"Siw9lh5Lj3WYMVai5qXqHJWz90wMhFT+Qvu3+yJiKqjEUhUUqoLjs9upqRPlfoOY+lfu10eprO1Kauof"+
"bK5g+Bk/jSHa3ZuwWKrc/YiKWdt1adQ/2MyLUJVKVa92v0FM/Sv366NU1nYlNfUPNldQj6XH0mMtG2Mh"+
"UyfK/QYx9a/cr49SWduV1NQ/2FxBIVQFJZaQWBJLCIklhMTCDHx4ePBWxVA8Pj5uj1jX19ferBiKm5ub"+
"7RHr+Pj4B7n0XGKEp9qT6uTkZHvEcrkOcUksl0tiuVwSS2K5hq3Pnz9LLJfruTfnE1Ge/vvn99LT937+"+
"/tzPb5JYe5XPN43rv7wxf/X/f3/9v7z2q+9tklgXFxe+cVybJtb5+fnyxLq6uvKN44o/Cv5MkDnC/Orj"+
"39IfBS8vL5cn1v39/bTb7XzjuDa5Tk9Ppy9fvixPrD3u7u68BNcm1+3t7cuSfV+aLrIn1+vXr70M12Y8"+
"1YcPH16eRU/kYu0/Fr5//356+/ataqHrINebN29+xFQv+fiHE0sIIbGEkFhCSCwhhMQSQmIJIbGEkFhC"+
"CIklhMQSQmIJISSWEBJLCIklhHgR/gTBp/Zl12y7cwAAAABJRU5ErkJggg==";

	//==============
	// Constructors
	//==============

	/// <summary>
	/// Class constructor.
	/// </summary>
	internal
	OnlineTestScript(Model aModel) :
	base(aModel)
		{
		}


	//==================
	// Internal Methods
	//==================

	protected override void
	Run()
		{
		// HHD 1.4 input tests
		// ===================
		OnlineCredential aCred = _CreateCredential();
		// Two fixed HHD 1.4 challenges; each reuses the helper's defaults and changes only the
		// caption, the challenge and the version.
		aCred.Caption = "HHD Test 1";
		aCred.ChallengeHHDUC = "0418701109487922DE50701500000078143633041,23";
		aCred.VersionHHDUC = "1.4";
		Docket.GetCredential(aCred);
		aCred = _CreateCredential();
		aCred.Caption = "HHD Test 2";
		aCred.ChallengeHHDUC = "039870110449661010004262560837050299041,15";
		aCred.VersionHHDUC = "1.4";
		Docket.GetCredential(aCred);


		// PromptOnly input test
		// =====================
		aCred = new OnlineCredential();
		// Built without the helper, so Flags is PromptOnly alone, and the null SecretLabel leaves
		// the credential without a secret label.
		aCred.Flags = OnlineCredentialFlags.PromptOnly;
		aCred.Caption = "Prompt Only Test";
		aCred.Prompt = "Should show some Text ...";
		aCred.SecretLabel = null;
		Docket.GetCredential(aCred);


		// Test Stub for SMS-TAN
		// =====================
		Docket.Append(OnlineDocketIcon.SendRecv, "SMS-TAN Testlauf");
		// Two mobile TAN media, one Active with a masked number and one Available with a full
		// number, go through the same selection prompt the FinTS media form uses, with a fixed
		// contact name.
		FinTanMedia[] aTestMedia = new FinTanMedia[2];
		FinTanMedia aMedia = new FinTanMedia();
		aMedia.TanMediaClass = "M";
		aMedia.TanMediaStatus = FinTanMediaStatus.Active;
		aMedia.TanMediaName = "Handy 1";
		aMedia.MobilePhoneNumberMasked = "*********5678";
		aTestMedia[0] = aMedia;
		aMedia = new FinTanMedia();
		aMedia.TanMediaClass = "M";
		aMedia.TanMediaStatus = FinTanMediaStatus.Available;
		aMedia.TanMediaName = "Handy 2";
		aMedia.MobilePhoneNumber = "0170/12345678";
		aTestMedia[1] = aMedia;
		aMedia = (FinTanMedia)Docket.SelectObject(Txt.Get("OnlineTanMediaFormFinTS_Heading"), Txt.Format("OnlineTanMediaFormFinTS_Prompt", "DummyContact"), aTestMedia);
		// SelectObject's result is cast back to FinTanMedia; null is logged as a cancel, otherwise
		// the chosen medium's name is logged.
		if (aMedia == null)
			Docket.Append(OnlineDocketIcon.Info, "Abgebrochen");
		else
			Docket.Append(OnlineDocketIcon.Info, "Gewählt: " + aMedia.TanMediaName);
		Docket.Append(OnlineDocketIcon.Info, "TAN-Nummer: Bitte geben Sie die SMS Tan ein.");
		aCred = _CreateCredential();
		// Flags is assigned again and NumericInput is added below with |=, giving
		// VisibleInput|NumericInput with a six-character limit and the FinTS TAN label.
		aCred.Flags = OnlineCredentialFlags.VisibleInput;
		aCred.SecretLabel = Txt.Get("OnlineCredentialManagerFinTS_TanLabel");
		aCred.SecretMaxLength = 6;
		aCred.Flags |= OnlineCredentialFlags.NumericInput;
		aCred.Caption = "smsTAN";
		aCred.Prompt = "Bitte geben Sie die SMS Tan ein.";
		Docket.GetCredential(aCred);


		// get PIN
		aCred = new OnlineCredential();
		aCred.Caption = "simple PIN Test";
		aCred.Prompt = "Text einer einfachen PIN-Eingabe. Wenn möglich sollte der Fokus sofort im Eingabefeld stehen, so dass man gleich lostippen kann.";
		// Flags replaces the default here: this PIN prompt has NumericInput and SaveOption but not
		// VisibleInput, and SaveOption supplies the text for the save choice.
		aCred.Flags = OnlineCredentialFlags.NumericInput | OnlineCredentialFlags.SaveOption;
		aCred.SaveOption = "Speichern oder auch nicht";
		aCred.SecretLabel = "PIN";


		Docket.GetCredential(aCred);
		// get TAN via simpleTan
		aCred = _CreateCredential();
		// The simpleTAN case is the helper's defaults plus its own caption and prompt.
		aCred.Caption = "simpleTAN Test";
		aCred.Prompt = "Text einer einfachen TAN-Eingabe. Wenn möglich sollte der Fokus sofort im Eingabefeld stehen, so dass man gleich lostippen kann.";
		Docket.GetCredential(aCred);

		// get TAN via photoTan
		aCred = _CreateCredential();
		aCred.Caption = "photoTAN Test";
		// The embedded IMAGE text is converted from base64 into bytes and set as the matrix-code
		// challenge; a malformed string would make Convert.FromBase64String throw a
		// FormatException.
		aCred.ChallengeMatrixCode = Convert.FromBase64String(IMAGE);
		Docket.GetCredential(aCred);
		}

	private OnlineCredential
	_CreateCredential()
		{
		// Builds the shared default of visible input, a prompt telling the tester to enter nothing
		// useful and cancel, and the label TAN; callers then override the caption and other
		// fields.
		OnlineCredential aCred = new OnlineCredential();
		aCred.Flags = OnlineCredentialFlags.VisibleInput;
		aCred.Prompt = "Achtung, dies ist nur ein Test. Bitte geben Sie hier nichts sinnvolles ein. Tippen oder Klicken Sie am Besten einfach immer auf Abbrechen.";
		aCred.SecretLabel = "TAN";
		return aCred;
		}
	}
}
