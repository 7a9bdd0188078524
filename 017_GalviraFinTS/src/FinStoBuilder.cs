using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Builds the standing order versions of SEPA
    /// payment types for a supported FIN contact.
    /// </summary>
    public abstract class FinStoBuilder : FinSingOrderBuilder
	{
		#region Internal Properties

		/// <summary>
		/// Gets a value indicating whether schedule dates are supported.
		/// </summary>
		protected abstract bool ScheduledDateSupported { get; }

		#endregion Internal
		
		#region Public Methods

		/// <summary>
		/// Creates a <code>FinOrder</code> for a supported FIN contact.
		/// </summary>
		/// <param name="aRemitt">FIN Remittance</param>
		/// <returns>An instance of the <see cref="FinOrder"/>.</returns>
		/// <remarks>
		/// Only a <see cref="FinSto"/> is accepted.
		/// </remarks>
		public override FinOrder Build(FinRemitt aRemitt)
		{
			// Only FinSto instances are accepted; any other remittance type raises
			// ArgumentException.
			if (aRemitt == null)
				throw new ArgumentNullException();

			if (!(aRemitt is FinSto))
				throw new ArgumentException();

			FinSegment aOrderSegment = this.BuildStoSegment((FinSto)aRemitt);

			// CreateOrder lets subclasses return a specialised order type, such as FinModifySto.
			FinOrder aOrder = this.CreateOrder(aOrderSegment);
			aOrder.OrderAcct = aRemitt.OrderingCustAcct;
			aOrder.OrderAmount = aRemitt.Amount;
			// The challenge uses class 10 with the payee account number as its parameter.
			aOrder.OrderChallengeClass = 10;
			aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;
			// Segment types not listed below get no visualization class or parameters.
			string sSegType = aOrderSegment.Type;
			switch (sSegType)
			{
				case "HKDAE":	// D+4 Einzelauftrag
					aOrder.OrderVisualizationClass = 34;
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.PayeePayerAcct.BankCode));
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
				case "HKDAL":	// HBCI4.10 D+4 Einrichten / Ändern einer Einfachen Zahlung (ALT)
					aOrder.OrderVisualizationClass = 40;
					// Null entries keep the parameter positions fixed, so later values land in the
					// slots the class expects.
					aOrder.AddOrderVisualizationParameter(null);
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.OrderID));
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.OrderingCustAcct.AcctNo));
					aOrder.AddOrderVisualizationParameter(null);
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
				case "HKDAN":   // HBCI4.10 D+5 Einrichten / Ändern einer Einfachen Zahlung (NEU)
					aOrder.OrderVisualizationClass = 43;
					// Null entries keep later parameters at their expected positions for class 43.
					aOrder.AddOrderVisualizationParameter(null);
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.PayeePayerAcct.BankCode));
					aOrder.AddOrderVisualizationParameter(null);
					aOrder.AddOrderVisualizationParameter(
						new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
			}
			return aOrder;
		}

        #endregion Public Methods
        
        #region Internal Methods

        /// <summary>
        /// Builds a FIN standing order segment.
        /// </summary>
        /// <param name="aSto">Encapsulated standing order request.</param>
        /// <returns>An initialized <see cref="FinSegment"/> segment object.</returns>
        protected FinSegment BuildStoSegment(FinSto aSto)
        {
            FinSegment aOrderSegment = this.BuildRemittSegment(aSto);

			//
			// If the schedule date is specified then we accept the 
			// scheduled date as a valid (postdated) standing order
			//
            if (this.ScheduledDateSupported)
            {
				// A null scheduled date is left unset, so the order takes effect without a
				// scheduled date.
				SwiftDate aScheduledDate = aSto.ScheduledDate;
				if (!aScheduledDate.IsNull)
					aOrderSegment.SetDateElement(10, 1, aSto.ScheduledDate);
            }

			string sSegType = aOrderSegment.Type;
			switch (sSegType)
			{
				case "HKDAL":	// HBCI4.10 D+4 Einrichten / Ändern einer Einfachen Zahlung (ALT)
				case "HKDAN":   // HBCI4.10 D+5 Einrichten / Ändern einer Einfachen Zahlung (NEU)
					// Only HKDAL and HKDAN reference an existing standing order, and they carry
					// its ID in group 11.
					if (aSto.OrderID != null)
						aOrderSegment.SetStringElement(11, 1, aSto.OrderID);
					break;
			}
            
            //
			// Extract standing order details...
			// These params are used to support SEPA standing orders
			//
            FinStoDetails aStoDetails = aSto.Details;
            // Details is required; a FinSto without details is rejected before any schedule fields
            // are written.
            if (aStoDetails == null)
            	throw new ArgumentException(); // Not a Standing Order

			// Standing order details normally use group 12 and the interruption uses group 13.
			int nGrpNoDetails = 12;
			int nGrpNoInterruption = 13;
			if (aOrderSegment.Type == "HKDAE")
			{
				// HKDAE version 5 and later shift the details to group 10, and HKDAE never gets an
				// interruption group.
				if (aOrderSegment.Version >= 5)
					nGrpNoDetails = 10;
				nGrpNoInterruption = 0; // Constant element: not supported
			}

			aOrderSegment.SetDateElement(nGrpNoDetails, 1, aStoDetails.ExecuteFirstTimeOn);
            aOrderSegment.SetStringElement(nGrpNoDetails, 2, ((char)aStoDetails.TimeUnit).ToString());
            aOrderSegment.SetIntegerElement(nGrpNoDetails, 3, aStoDetails.PeriodLen);
            aOrderSegment.SetIntegerElement(nGrpNoDetails, 4, aStoDetails.ExecDay);
            SwiftDate aLastScheduledDate = aStoDetails.LastScheduledDate;
            // An open-ended standing order has no last scheduled date, so the element is left
            // unset.
            if (!aLastScheduledDate.IsNull)
	            aOrderSegment.SetDateElement(nGrpNoDetails, 5, aStoDetails.LastScheduledDate);
            
			//
			// Extract data elements from second data group...
			//
            FinStoInterruption aIntrp = aSto.Interruption;
            // A group number of 0 turns off writing the interruption even when one is present.
            if (aSto.Interruption != null && nGrpNoInterruption > 0)
            {
				aOrderSegment.SetBoolElement(nGrpNoInterruption, 1, aIntrp.AnnualInterruption);
				SwiftDate aInterruptionFrom = aIntrp.InterruptionFrom;
				if (!aInterruptionFrom.IsNull)
					aOrderSegment.SetDateElement(nGrpNoInterruption, 2, aIntrp.InterruptionFrom);
				if (!aIntrp.InterruptionTo.IsNull)
					aOrderSegment.SetDateElement(nGrpNoInterruption, 3, aIntrp.InterruptionTo);
				// Zero skipped payments is treated as "not specified" and left out of the segment.
				if (aIntrp.PaymtSkippedNo > 0)
					aOrderSegment.SetIntegerElement(nGrpNoInterruption, 4, aIntrp.PaymtSkippedNo);
				SwiftAmt aDifferingAmt = aIntrp.DifferingAmt;
				if (!aDifferingAmt.IsNull)
					aOrderSegment.SetAmount(nGrpNoInterruption, 5, aDifferingAmt);
            }

            return aOrderSegment;
        }
        #endregion Internal Methods

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class using the specified
        /// <see cref="FinContact"/> <paramref name="aContact"/>.
        /// </summary>
        /// <param name="aContact">Contact associated with the order.</param>
        protected FinStoBuilder(FinContact aContact)
            : base(aContact)
        {
        }
        #endregion Constructor
	}
}
