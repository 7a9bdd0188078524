namespace Galvira.FinTS
{
    /// <summary>
    /// Instantiates 'HKDAN' (Modify Standing Orders)
    /// for a supported FIN contact.
    /// </summary>
    public class FinModifyStoBuilder : FinStoBuilder
    {
        #region Protected Properties

		/// <summary>
		/// Indicates whether a schedule date is supported
		/// for a modify standing order.
		/// </summary>
        protected override bool ScheduledDateSupported
        {
            get
            {
                // Scheduled modification dates are allowed only when the bank allows at least one
                // scheduled modification.
                return this.MaxScheduledModifications > 0;
            }
        }

        #endregion Protected Properties

        #region Public Properties

		/// <summary>
		/// Gets the maximum number of scheduled modifications of a
		/// standing order.
		/// </summary>
		public int MaxScheduledModifications { get { return this.GetIntegerParameter(1); } }

		/// <summary>
		/// Gets the minimum lead time (in days) of any 'HKDAN' message sent
		/// during the current dialog.
		/// </summary>
		public int MinLeadTime { get { return this.GetIntegerParameter(2); } }

		/// <summary>
		/// Gets the maximum lead time (in days) of any 'HKDAN' message sent
		/// during the current dialog.  A value of zero indicates that there is
		/// no upper limit on the lead time.
		/// </summary>
		public  int MaxLeadTime { get { return this.GetIntegerParameter(3); } }
		
		/// <summary>
		/// Lists the available standing order period lengths in months.
		/// </summary>
		public string PeriodLenInMonths { get { return this.GetStringParameter(15); } }

		/// <summary>
		/// Lists the available standing order counter days in reverse order.
		/// </summary>
		public string MonthDaysAvailable { get { return this.GetStringParameter(16); } }

		/// <summary>
		/// Lists the available standing order period (WW) lengths in weeks.
		/// </summary>
		public string PeriodLenInWeeks { get { return this.GetStringParameter(17); } }

		/// <summary>
		/// Lists the available standing order weekdays  in reverse order.
		/// </summary>
		public string WeekDaysAvailable { get { return this.GetStringParameter(18); } }

		/// <summary>
		/// Indicates whether or not the payee account parameters may be modified.
		/// </summary>
		public bool PayeeAcctModifiable { get { return this.GetBoolParameter(4); } }

		/// <summary>
		/// Indicates whether or not the payee name may be modified.
		/// </summary>
		public bool PayeeNameModifiable { get { return this.GetBoolParameter(5); } }
		
		/// <summary>
		/// Indicates whether or not the payment amount may be modified.
		/// </summary>
		public bool AmtModifiable { get { return this.GetBoolParameter(6); } }

		/// <summary>
		/// Indicates whether or not the text key may be modified.
		/// </summary>
		public bool TextKeyModifiable { get { return this.GetBoolParameter(7); } }

		/// <summary>
		/// Indicates whether or not the payment purpose may be modified.
		/// </summary>
		public bool PaymtPurposeModifiable { get { return this.GetBoolParameter(8); } }

		/// <summary>
		/// Indicates whether standing orders' first scheduled payment date may 
		/// be changed if the standing order first scheduled payment date 
		/// has been reached.
		/// </summary>

		public bool FirstScheduledDateMod { get { return this.GetBoolParameter(9); } }

		/// <summary>
		/// Indicates whether or not the time unit (e.g. monthly) may be modified.
		/// </summary>
		public bool TimeUnitModifiable { get { return this.GetBoolParameter(10); } }

		/// <summary>
		/// Indicates whether or not the period length may be modified.
		/// </summary>
		public bool PeriodLenModifiable { get { return this.GetBoolParameter(11); } }
		
		/// <summary>
		/// Indicates whether or not the execution day may be modified.
		/// </summary>
		public bool ExecDayModifiable { get { return this.GetBoolParameter(12); } }

		/// <summary>
		/// Indicates whether or not the last execution day may be modified.
		/// </summary>
		public bool LastScheduledDateModif { get { return this.GetBoolParameter(13); } }
		
        #endregion Public Properties

        #region Protected Methods
        
		/// <summary>
		/// Constructs a <see cref="FinOrder"/>.
		/// </summary>
		/// <param name="aSegment">Segment.</param>
		/// <returns>An instance of the order.</returns>
		protected override FinOrder CreateOrder(FinSegment aSegment)
        {
            return new FinModifySto(aSegment);
        }
        #endregion Protected Methods
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class using the specified
        /// <see cref="FinContact"/>
        /// <paramref name="aContact"/>.
        /// </summary>
        /// <param name="aContact">Contact associated with the order.</param>
        public FinModifyStoBuilder(FinContact aContact)
            : base(aContact)
        {
			FinOrderSegmentInfo[] vaSegmentInfo =
            {
                new FinOrderSegmentInfo("HKDAN", "HIDANS", 5, 300),
                new FinOrderSegmentInfo("HKDAN", "HIDANS", 4, 220),
                new FinOrderSegmentInfo("HKDAN", "HIDANS", 3, 210),
                new FinOrderSegmentInfo("HKDAN", "HIDANS", 2, 201)
            };
            
            this.Init(vaSegmentInfo);
			// Parameters 14 to 19 are read as a separate data group, which backs the period and
			// day lists above.
			this.SetParamsGD(14, 19);
        }
        #endregion Constructor
	}
}
