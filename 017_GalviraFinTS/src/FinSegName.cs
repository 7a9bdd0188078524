namespace Galvira.FinTS
{
	/// <summary>
	/// Segment types: HK... orders, HI... responses, HI...S parameter segments.
	/// </summary>
	public static class FinSegName
	{
		public const string HKBSL  = "HKBSL";		// cancel postdated SEPA business direct debit
		public const string HIBSLS = "HIBSLS";
		public const string HKCDB  = "HKCDB";		// SEPA standing orders
		public const string HICDBS = "HICDBS";
		public const string HKCDL  = "HKCDL";		// cancel SEPA standing order
		public const string HICDLS = "HICDLS";
		public const string HKCSL  = "HKCSL";		// cancel postdated SEPA transfer
		public const string HICSLS = "HICSLS";
		public const string HKDSB  = "HKDSB";		// SEPA direct debits received
		public const string HIDSB  = "HIDSB";
		public const string HIDSBS = "HIDSBS";
		public const string HKDSL  = "HKDSL";		// cancel postdated SEPA direct debit
		public const string HIDSLS = "HIDSLS";
		public const string HKDSW  = "HKDSW";		// reject SEPA direct debit
		public const string HIDSWS = "HIDSWS";
		public const string HKIPZ  = "HKIPZ";		// SEPA instant payment
		public const string HIIPZ  = "HIIPZ";
		public const string HIIPZS = "HIIPZS";
		public const string HIIPS  = "HIIPS";		// status of a SEPA instant payment
		public const string HISPA  = "HISPA";		// SEPA account information
	}
}
