using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// A FinTS order: the order segment sent to the bank, and the response and status segments
	/// the bank returned for it. Subclasses evaluate the responses in OnExecuteComplete.
	/// </summary>
	public class FinOrder
	{
		/// <param name="aOrderSegment">The order segment, or null when a subclass sets it later.</param>
		/// <param name="sOrderName">Name of the order class, e.g. "FinAcctBal".</param>
		public FinOrder(FinSegment aOrderSegment, string sOrderName)
		{
			m_aOrderSegment = aOrderSegment;
			m_sOrderName = sOrderName;
		}

		public FinSegment OrderSegment
		{
			get { return m_aOrderSegment; }
		}

		/// <summary>
		/// The order segment type, e.g. "HKSAL".
		/// </summary>
		public string OrderType
		{
			get { return m_aOrderSegment.Type; }
		}

		public int OrderSegNo
		{
			get { return m_aOrderSegment.SegNo; }
		}

		public FinSegments ResponseSegments
		{
			get { return m_vResponseSegments; }
		}

		/// <summary>
		/// The first response segment, or null.
		/// </summary>
		public FinSegment ResponseSegment
		{
			get { return (m_vResponseSegments.Count > 0) ? m_vResponseSegments[0] : null; }
		}

		public FinStatusSegment StatusSegment
		{
			get { return m_aStatusSegment; }
		}

		public bool Success
		{
			get { return m_aStatusSegment != null && m_aStatusSegment.Success; }
		}

		/// <summary>
		/// Lowest status code that is reported to the user.
		/// </summary>
		public int StatusThreshold
		{
			get { return m_nStatusThreshold; }
			set { m_nStatusThreshold = value; }
		}

		public bool Executed
		{
			get { return m_fExecuted; }
		}

		public string DialogID
		{
			get { return m_sDialogID; }
		}

		public int MsgNo
		{
			get { return m_nMsgNo; }
		}

		/// <summary>
		/// The order ID the bank assigned, e.g. to a standing order.
		/// </summary>
		public string OrderID
		{
			get { return m_sOrderID; }
		}

		public FinAcct OrderAcct
		{
			get { return m_aOrderAcct; }
			set { m_aOrderAcct = value; }
		}

		public SwiftAmt OrderAmount
		{
			get { return m_aOrderAmount; }
			set { m_aOrderAmount = value; }
		}

		public int OrderChallengeClass
		{
			get { return m_nOrderChallengeClass; }
			set { m_nOrderChallengeClass = value; }
		}

		public string OrderChallengeParameter
		{
			get { return m_sOrderChallengeParameter; }
			set { m_sOrderChallengeParameter = value; }
		}

		/// <summary>
		/// Challenge class (ZKA) of the order, sent in HKTAN with the visualization parameters.
		/// </summary>
		public int OrderVisualizationClass
		{
			get { return m_nOrderVisualizationClass; }
			set { m_nOrderVisualizationClass = value; }
		}

		/// <summary>
		/// Appends a parameter of the challenge class; null keeps its position empty.
		/// </summary>
		public void AddOrderVisualizationParameter(FinDataElement aParameter)
		{
			m_vOrderVisualizationParameters.Add(aParameter);
		}

		internal IList<FinDataElement> OrderVisualizationParameters
		{
			get { return m_vOrderVisualizationParameters; }
		}

		public void SetStatusSegment(FinStatusSegment aStatusSegment)
		{
			m_aStatusSegment = aStatusSegment;
		}

		/// <summary>
		/// When the bank announced more data with a scroll reference (status 3040), puts the
		/// reference into the order segment so that the order can be sent again.
		/// </summary>
		public bool ExecuteAgain()
		{
			string sScrollRef = (m_aStatusSegment != null) ? m_aStatusSegment.ScrollRef : null;
			if (sScrollRef == null)
				return false;
			return InsertScrollRef(sScrollRef);
		}

		/// <summary>
		/// Marks the order as executed and evaluates the responses.
		/// </summary>
		public void SetExecuted()
		{
			m_fExecuted = true;
			OnExecuteComplete();
		}

		internal void AddResponseSegment(FinSegment aSegment)
		{
			m_vResponseSegments.Add(aSegment);
		}

		internal void SetMessageRef(string sDialogID, int nMsgNo)
		{
			m_sDialogID = sDialogID;
			m_nMsgNo = nMsgNo;
		}

		protected void SetOrderSegment(FinSegment aOrderSegment)
		{
			m_aOrderSegment = aOrderSegment;
		}

		protected void SetOrderID(string sOrderID)
		{
			m_sOrderID = sOrderID;
		}

		/// <summary>
		/// Puts a scroll reference into the order segment; false when the order cannot scroll.
		/// </summary>
		protected virtual bool InsertScrollRef(string sScrollRef)
		{
			return false;
		}

		protected virtual void OnExecuteComplete()
		{
		}

		private FinSegment m_aOrderSegment;
		private string m_sOrderName;		// name of the order class, kept for the trace in a debugger
		private FinSegments m_vResponseSegments = new FinSegments();
		private FinStatusSegment m_aStatusSegment;
		private int m_nStatusThreshold;
		private bool m_fExecuted;
		private string m_sDialogID;
		private int m_nMsgNo;
		private string m_sOrderID;
		private FinAcct m_aOrderAcct;
		private SwiftAmt m_aOrderAmount;
		private int m_nOrderChallengeClass;
		private string m_sOrderChallengeParameter;
		private int m_nOrderVisualizationClass;
		private List<FinDataElement> m_vOrderVisualizationParameters = new List<FinDataElement>();
	}
}
