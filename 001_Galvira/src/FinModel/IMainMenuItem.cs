using System;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// IBaseMenuItem

	/// <summary>
	/// An item of one of the app's own menus (tools, help, sort).
	/// </summary>
	public interface IBaseMenuItem
	{
		string				Name				{ get; }
		string				Description			{ get; }
		string				IconName			{ get; }
	}

	/////////////////////////////////////////////////////////////////////////
	// IMainMenuItem

	/// <summary>
	/// An item of the main menu, which a key can choose.
	/// </summary>
	public interface IMainMenuItem : IBaseMenuItem
	{
		char				KeyChar				{ get; }
	}

	/////////////////////////////////////////////////////////////////////////
	// BaseMenuItem

	public class BaseMenuItem : IMainMenuItem
	{
		private string		m_sName;
		private string		m_sDescription;
		private string		m_sIconName;
		private char		m_chKeyChar;

		public BaseMenuItem(string sName, string sDescription, string sIconName, char chKeyChar = '\0')
		{
			m_sName = sName;
			m_sDescription = sDescription;
			m_sIconName = sIconName;
			m_chKeyChar = chKeyChar;
		}

		public string Name
		{
			get { return m_sName; }
		}

		public string Description
		{
			get { return m_sDescription; }
		}

		public string IconName
		{
			get { return m_sIconName; }
		}

		public char KeyChar
		{
			get { return m_chKeyChar; }
		}
	}
}
