using System;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    /// <summary>
    /// Instantiates 'HKDAB' (Standing Orders) for
    /// a supported FIN contact.
    /// </summary>
    public class FinAllStoBuilder : FinOrderBuilder
    {
        #region Public Methods

        /// <summary>
        /// Creates a <code>FinTS</code> order for a supported FIN contact.
        /// </summary>
        /// <param name="aOrderAcct">Customer's account.</param>
        /// <param name="sOrderID">Optional ID of a single standing order to query.</param>
        /// <returns>An instance of the order.</returns>
		public FinAllSto Build(FinAcct aOrderAcct, string sOrderID)
        {
			// The account is required because the order segment is built for it.
			if (aOrderAcct == null)
				throw new ArgumentNullException();

			FinSegment aOrderSegment = this.BuildOrderSegment(aOrderAcct);
			// A null order ID leaves group 3 empty, which asks for all standing orders on the
			// account rather than a single one.
			if (sOrderID != null)
				aOrderSegment.SetStringElement(3, 1, sOrderID);

			return new FinAllSto(aOrderSegment);
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the class using the
		/// specified <see cref="FinContact"/>
		/// <paramref name="aContact"/>.
		/// </summary>
		/// <param name="aContact">Contact associated with the order.</param>
		public FinAllStoBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			// Entries run from newest to oldest segment version, each paired with a number that
			// Init receives alongside the version.
			FinOrderSegmentInfo[] vaSegmentInfos =
			{
				new FinOrderSegmentInfo("HKDAB", "HIDABS", 4, 300),
				new FinOrderSegmentInfo("HKDAB", "HIDABS", 3, 220),
				new FinOrderSegmentInfo("HKDAB", "HIDABS", 2, 210),
				new FinOrderSegmentInfo("HKDAB", "HIDABS", 1, 201)
			};

			this.Init(vaSegmentInfos);
		}
		#endregion
    }
}
