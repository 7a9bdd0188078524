using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	[Flags]
	public enum ModelSessionSelectionChange
	{
		None = 0,
		AcctSelection = 0x0001
	}

	public class ModelSessionSelectionChangeEventArgs : EventArgs
	{
		public ModelSessionSelectionChangeEventArgs(ModelSessionSelectionChange nChange)
		{
			Change = nChange;
		}

		public ModelSessionSelectionChange Change { get; private set; }
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelSession

	/// <summary>
	/// The session of the screens with the open model: the model and the accounts the user has
	/// selected (one account, a group or all accounts).
	/// </summary>
	public class ModelSession : IDisposable
	{
		private static ModelSession g_aSingleton;

		private Model m_aModel;
		private AcctChoice m_aAllAcctsChoice;
		private AcctChoice m_aChoice;

		private ModelSession(Model aModel)
		{
			m_aModel = aModel;
			m_aAllAcctsChoice = new AllAccts(aModel);
			m_aChoice = m_aAllAcctsChoice;
			m_aModel.Accts.Changed += Accts_Changed;
		}

		/// <summary>
		/// Starts the session of a model that has just been opened; an earlier session ends.
		/// </summary>
		public static void Create(Model aModel)
		{
			if (g_aSingleton != null)
				g_aSingleton.Dispose();
			g_aSingleton = new ModelSession(aModel);
		}

		public static ModelSession Singleton
		{
			get { return g_aSingleton; }
		}

		public static AcctTypes AllAcctTypes
		{
			get { return AcctTypes.All; }
		}

		public void Dispose()
		{
			if (m_aModel != null) {
				m_aModel.Accts.Changed -= Accts_Changed;
				m_aModel = null;
			}
			if (g_aSingleton == this)
				g_aSingleton = null;
		}

		public event EventHandler<ModelSessionSelectionChangeEventArgs> SelectedAcctsChanged;

		public Model Model
		{
			get { return m_aModel; }
		}

		/// <summary>
		/// Send/receive when the main screen starts: taken from the setting when the session starts;
		/// clearing it leaves the setting as it is.
		/// </summary>
		public bool RundrufOnStart { get; set; } = LocalSettings.RundrufOnStart;

		#region Selection

		public AcctChoice AllAcctsChoice
		{
			get { return m_aAllAcctsChoice; }
		}

		public AcctChoice AcctChoice
		{
			get { return m_aChoice; }
		}

		public void SelectAcctChoice(AcctChoice aChoice)
		{
			if (aChoice == null)
				aChoice = m_aAllAcctsChoice;
			if (aChoice != m_aChoice) {
				m_aChoice = aChoice;
				OnSelectedAcctsChanged(ModelSessionSelectionChange.AcctSelection);
			}
		}

		public void SelectAllAccts()
		{
			SelectAcctChoice(m_aAllAcctsChoice);
		}

		public bool IsHighlight(AcctChoice aChoice)
		{
			return aChoice == m_aChoice && m_aChoice != m_aAllAcctsChoice;
		}

		/// <summary>
		/// The choices of the account pickers: all accounts, then the groups with their accounts.
		/// </summary>
		public AcctChoice[] GetChoices()
		{
			List<AcctChoice> vChoices = new List<AcctChoice>();
			vChoices.Add(m_aAllAcctsChoice);
			m_aModel.Groups.AddGroupedAcctChoices(vChoices, false, false, true);
			return vChoices.ToArray();
		}

		/// <summary>
		/// The position of the selected choice in GetChoices.
		/// </summary>
		public int GetChoicesIndex()
		{
			return Array.IndexOf(GetChoices(), m_aChoice);
		}

		/// <summary>
		/// Numbers the screens keep for the session (e.g. where a list was scrolled to); 0 until set.
		/// </summary>
		public int GetSessionStateInt(string sKey)
		{
			int nValue;
			return m_vSessionState.TryGetValue(sKey, out nValue) ? nValue : 0;
		}

		public void SetSessionStateInt(string sKey, int nValue)
		{
			m_vSessionState[sKey] = nValue;
		}

		private Dictionary<string, int> m_vSessionState = new Dictionary<string, int>();

		public Acct[] SelectedAccts
		{
			get { return m_aChoice.GetAccts(); }
		}

		public int SelectedAcctCount
		{
			get { return SelectedAccts.Length; }
		}

		public bool HaveSelection
		{
			get { return SelectedAcctCount > 0; }
		}

		public Acct FirstAcct
		{
			get {
				Acct[] vAccts = SelectedAccts;
				return (vAccts.Length > 0) ? vAccts[0] : null;
			}
		}

		/// <summary>
		/// The account selected alone; null when several or none are selected.
		/// </summary>
		public Acct SingleAcct
		{
			get {
				Acct[] vAccts = SelectedAccts;
				return (vAccts.Length == 1) ? vAccts[0] : null;
			}
		}

		public AcctTypes SelectedAcctTypes
		{
			get {
				AcctTypes nTypes = AcctTypes.None;
				foreach (Acct aAcct in SelectedAccts)
					nTypes |= aAcct.AcctType;
				return nTypes;
			}
		}

		/// <summary>
		/// The currency of the selected accounts, if they share one; else EUR.
		/// </summary>
		public string CurrencyCode
		{
			get {
				string sCurrency = null;
				foreach (Acct aAcct in SelectedAccts) {
					if (sCurrency == null)
						sCurrency = aAcct.Currency;
					else if (sCurrency != aAcct.Currency)
						return "EUR";
				}
				return sCurrency ?? "EUR";
			}
		}

		public ViewID SupportedViews
		{
			get {
				ViewID nViews = 0;
				foreach (Acct aAcct in SelectedAccts)
					nViews |= aAcct.SupportedViews;
				return nViews;
			}
		}

		public bool HaveOfflineAcctTypes(AcctTypes nAcctTypes)
		{
			foreach (Acct aAcct in SelectedAccts)
				if ((aAcct.AcctType & nAcctTypes) != 0 && aAcct.IsOfflineAccount)
					return true;
			return false;
		}

		#endregion

		protected virtual void OnSelectedAcctsChanged(ModelSessionSelectionChange nChange)
		{
			SelectedAcctsChanged?.Invoke(this, new ModelSessionSelectionChangeEventArgs(nChange));
		}

		/// <summary>
		/// A selected account or group that is gone falls back to all accounts.
		/// </summary>
		private void Accts_Changed(object sender, EventArgs e)
		{
			Acct aAcct = m_aChoice as Acct;
			if (aAcct != null && aAcct.Parent == null)
				SelectAllAccts();
			AcctGroup aGroup = m_aChoice as AcctGroup;
			if (aGroup != null && aGroup.Parent == null)
				SelectAllAccts();
		}
	}
}
