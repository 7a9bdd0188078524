using System;
using Android.OS;
using Galvira.AuthUI;
using Galvira.FinModel;

namespace Galvira.BankingForms {

/// <summary>
/// The docket a script of OnlineBankingImpl runs with: hands its lines, its end and its questions
/// to the user on to the docket view shown (TargetDocket), on the main thread. Views come and go
/// while the script runs (the docket bar, the docket screen after a rotation): the lines are read
/// from the script, and a question asked while no view is there is put to the next one.
/// </summary>

public class OnlineDocketProxy : Galvira.FinModel.IOnlineDocket {
	public OnlineDocketProxy(OnlineScript aScript) {
		m_aScript = aScript;
		m_aHandler = new Handler(Looper.MainLooper);
		}

	/// <summary>
	/// The view shown, or null; set on the main thread.
	/// </summary>

	public IOnlineDocket TargetDocket {
		get { return m_aTargetDocket; }
		set {
			m_aTargetDocket = value;
			if (value != null && m_fnPendingQuestion != null) {
				Action<IOnlineDocket> fnQuestion = m_fnPendingQuestion;
				m_fnPendingQuestion = null;
				fnQuestion(value);
				}
			}
		}

	// Galvira.FinModel.IOnlineDocket members (called on the script thread) ====

	public event EventHandler<OnlineDocketFinishedEventArgs> Finished;

	public OnlineDocketState State {
		get { return m_aScript.DocketState; }
		}

	public void Init(string sTitle) {
		}

	public bool CancelFlag {
		get { return m_aScript.CancelFlag; }
		}

	public void Abort() {
		}

	public void Cancel() {
		_Post(aTarget => aTarget.Cancel());
		}

	public void Append(OnlineDocketIcon nIcon, string sText) {
		_Post(aTarget => aTarget.Append(nIcon, sText));
		}

	/// <summary>
	/// As the docket screen did: the sound tells success from errors, and the view closes itself
	/// only when auto-close is set, the docket is not modal and nothing worse than Success was
	/// reported.
	/// </summary>

	public void Finish() {
		OnlineDocketIcon nWorstIcon = WorstIcon;
		bool fClose = LocalSettings.AutoCloseDocket && !m_aScript.Modal && nWorstIcon <= OnlineDocketIcon.Success;
		_Post(aTarget => {
			if (! LocalSettings.SoundDisabled) {
				aTarget.PlaySound(nWorstIcon >= OnlineDocketIcon.Error ? OnlineDocketSound.Error : OnlineDocketSound.Finish);
				}
			aTarget.Finish(fClose);
			});
		if (Finished != null) {
			Finished(this, new OnlineDocketFinishedEventArgs(nWorstIcon, m_aScript.CancelFlag));
			}
		}

	public void TraceAppend(string sText) {
		}

	public void TraceAppendLine(string sText) {
		}

	public bool ConnectToInternet() {
		return true;
		}

	public void DisconnectFromInternet() {
		}

	/// <summary>
	/// Asks the view and waits for OnlineScript.GetCredentialFinished; the secret entered, and
	/// whether to save it, go back into aCredential.
	/// </summary>

	public bool GetCredential(OnlineCredential aCredential) {
		AuthCredential aAuthCredential = _ToAuthCredential(aCredential);
		m_aScript.BeginDocketDialog();
		_Ask(aTarget => aTarget.GetCredential(aAuthCredential));
		object oNone;
		if (! m_aScript.AwaitDocketDialog(out oNone)) {
			return false;
			}
		aCredential.SecretValue = aAuthCredential.SecretValue;
		aCredential.SaveSecretValue = aAuthCredential.SaveSecretValue;
		return true;
		}

	public object SelectObject(string sHeading, string sPrompt, object[] vObjects) {
		m_aScript.BeginDocketDialog();
		_Ask(aTarget => aTarget.SelectObject(sHeading, sPrompt, null, vObjects));
		object aObject;
		return m_aScript.AwaitDocketDialog(out aObject) ? aObject : null;
		}

	public OnlineDocketIcon WorstIcon {
		get { return m_aScript.WorstDocketItem.Icon; }
		}

	// Private ================================================================

	static AuthCredential _ToAuthCredential(OnlineCredential aCredential) {
		AuthCredential aAuthCredential = new AuthCredential();
		OnlineCredentialFlags nFlags = aCredential.Flags;
		if ((nFlags & OnlineCredentialFlags.PromptOnly) != 0) {
			aAuthCredential.Flags |= AuthCredentialFlags.SecretNA;
			}
		if ((nFlags & OnlineCredentialFlags.VisibleInput) == 0) {
			aAuthCredential.Flags |= AuthCredentialFlags.Password;
			}
		if ((nFlags & OnlineCredentialFlags.NumericInput) != 0) {
			aAuthCredential.Flags |= AuthCredentialFlags.Numeric;
			}
		if ((nFlags & OnlineCredentialFlags.SaveOption) != 0) {
			aAuthCredential.Flags |= AuthCredentialFlags.SaveOption;
			}
		aAuthCredential.Caption = aCredential.Caption;
		aAuthCredential.Prompt = aCredential.Prompt;
		aAuthCredential.SecretLabel = aCredential.SecretLabel;
		aAuthCredential.SecretValue = aCredential.SecretValue;
		aAuthCredential.SecretMaxLength = aCredential.SecretMaxLength;
		aAuthCredential.SaveOption = aCredential.SaveOption;
		aAuthCredential.SaveSecretValue = aCredential.SaveSecretValue;
		aAuthCredential.ChallengeHHDUC = aCredential.ChallengeHHDUC;
		aAuthCredential.VersionHHDUC = aCredential.VersionHHDUC;
		aAuthCredential.ChallengeMatrixCode = aCredential.ChallengeMatrixCode;
		return aAuthCredential;
		}

	void _Post(Action<IOnlineDocket> fnCall) {
		m_aHandler.Post(() => {
			if (m_aTargetDocket != null) {
				fnCall(m_aTargetDocket);
				}
			});
		}

	void _Ask(Action<IOnlineDocket> fnQuestion) {
		m_aHandler.Post(() => {
			if (m_aTargetDocket != null) {
				fnQuestion(m_aTargetDocket);
				}
				else {
				m_fnPendingQuestion = fnQuestion;
				}
			});
		}

	private OnlineScript m_aScript;
	private Handler m_aHandler;
	private IOnlineDocket m_aTargetDocket;
	private Action<IOnlineDocket> m_fnPendingQuestion;
	}
}
