namespace Galvira.FinTS
{
	/// <summary>
	/// Contact slots of a security media.
	/// </summary>
	public static class FinContactFlags
	{
		/// <summary>The first (default) contact of the media.</summary>
		public const int None = 0;
	}

	/// <summary>
	/// Challenge classes of orders that are not payments.
	/// </summary>
	public static class FinOrderVisualizationClass
	{
		/// <summary>Bank administrative orders such as a PIN change.</summary>
		public const int BankAdministrative = 62;
	}

	/// <summary>
	/// Formats of a TAN (<see cref="FinTanProcessParameters.TanFormat"/>).
	/// </summary>
	public static class FinTanFormat
	{
		public const int Numeric = 1;
	}
}
