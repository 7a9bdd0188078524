using System;

namespace Galvira.Scraper
{
	/// <summary>
	/// Class to contain a query choice for a <see cref="ScraperResult"/> of code <see cref="ScraperResultCode.QueryResponseNeeded"/>.
	/// </summary>
	public class ScraperResultQueryChoice
	{
		//
		//members
		//
		private string m_sValue;
		private string m_sText;
		private bool m_fDefault;

		//
		//constructors
		//

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperResultQueryChoice"/> class.
		/// </summary>
		public ScraperResultQueryChoice(string sValue, string sText, bool fDefault = false)
		{
			// Both value and display text are required; an empty string is allowed.
			if ((sValue == null) || (sText == null)) throw new ArgumentNullException();
			m_sValue = sValue;
			m_sText = sText;
			m_fDefault = fDefault;
		}

		//
		//properties
		//

		/// <summary>
		/// Returns the implicitly typed value of the selection.
		/// </summary>
		public string Value
		{
			get
			{
				return m_sValue;
			}
		}

		/// <summary>
		/// Returns the display text of the selection.
		/// </summary>
		public string Text
		{
			get
			{
				return m_sText;
			}
		}

		/// <summary>
		/// Returns True if this is the default selection, or False otherwise.
		/// </summary>
		public bool Default
		{
			get
			{
				return m_fDefault;
			}
		}

		//
		//public methods
		//

		/// <summary>
		/// Overridden ToString() to return the "Text" propert of the choice.
		/// </summary>
		/// <returns>"Text" property of the choice.</returns>
		public override string ToString()
		{
			// List controls that call ToString show the display text, not the value.
			return m_sText; //this instance represents the display text
		}
	}
}
