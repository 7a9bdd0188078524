using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents the FIN 'HKDAN' Modify Standing Order
    /// request and associated operations.
    /// </summary>
    public class FinModifySto : FinOrder
    {
        #region Public Properties

		/// <summary>
		/// Text key which the standing order to be changed had assigned by the account servicing institution.
		/// </summary>
		public string OldOrderID { get { return m_sOldOrderID; } }

        #endregion Public Properties
        
        #region Protected Methods

        /// <summary>
        /// Parses response segment to extract standing order ID (and 
		/// old standing order ID, if present).
        /// </summary>
        protected override void OnExecuteComplete()
        {
            // When there is no response segment, OrderID and OldOrderID keep their earlier values.
            FinSegment aResponseSegment = this.ResponseSegment;
			if (aResponseSegment == null)
				return;

			this.SetOrderID(aResponseSegment.GetStringElement(2, 1));
			// Group 3 holds the ID the standing order had before the change; it may be absent.
			m_sOldOrderID = aResponseSegment.GetStringElement(3, 1); 
        }

        #endregion Protected Methods
        
        #region Private Fields

		private string m_sOldOrderID;

        #endregion Private Fields
        
        #region Internal Constructor

        /// <summary>
        /// Initializes a new instance of the class using the specified order segment
        /// <paramref name="aOrderSegment"/>.
        /// </summary>
        /// <param name="aOrderSegment">Encapsulated FIN order segment.</param>
        public FinModifySto(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinModifySto")
        {

		}
        #endregion Internal Constructor
	}
}
