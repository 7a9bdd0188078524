using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel
{
	public static class SepaBatchBookingConverter
	{
		/// <summary>
		/// Any value not listed, including out-of-range casts, shows the "unknown" text.
		/// </summary>
		/// <summary>
		/// The texts of Default, True and False, indexed by their values.
		/// </summary>
		public static string[] GetAllDescriptions()
		{
			return new string[] {
				GetDescription(SepaTriState.Default),
				GetDescription(SepaTriState.True),
				GetDescription(SepaTriState.False) };
		}

		public static string GetDescription(SepaTriState nBtchBookg)
		{
			switch (nBtchBookg)
			{
				default:
					return Txt.Get("SepaBatchBooking_Unknown");
				case SepaTriState.Default:
					return Txt.Get("SepaBatchBooking_Default");
				case SepaTriState.False:
					return Txt.Get("SepaBatchBooking_False");
				case SepaTriState.True:
					return Txt.Get("SepaBatchBooking_True");
			}
		}
	}
}
