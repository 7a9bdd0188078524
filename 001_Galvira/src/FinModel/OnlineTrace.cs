using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Galvira.Util;
using Galvira.Crypto;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>Object that contains a single online trace, persisted as a separate file per trace.</summary>
	public class OnlineTrace : ModelObject
	{
		#region Internal constructor

		// Internal constructors, used by Model.OnlineTraces collection class

		#region (internal) OnlineTrace (construct) - Construct new online trace
		/// <summary>Construct new online trace.</summary>
		/// <param name="aModel">Current <see cref="Model" /> instance.</param>
		/// <param name="tTimeStamp">Timestamp of the online trace.</param>
		/// <param name="sTitle">Title of the online trace.</param>
		internal OnlineTrace(Model aModel, DateTime tTimeStamp, string sTitle) : base(aModel)
		{
			m_aModel = aModel;
			m_tTimeStamp = tTimeStamp;
			m_sTitle = sTitle;
		}
		#endregion
		#region (internal) OnlineTrace (construct) - Construct existing online trace
		/// <summary>Construct existing online trace.</summary>
		/// <param name="aModel">Current <see cref="Model" /> instance.</param>
		/// <param name="sTraceName">Name of the trace file, without directory.</param>
		internal OnlineTrace(Model aModel, string sTraceName) : base(aModel)
		{
			m_aModel = aModel;
			try
			{
				// The first 14 characters must be the timestamp written by ToString; the rest of
				// the name is the title, so "20240101120000Pay" gives title "Pay".
				m_tTimeStamp = DateTime.ParseExact(sTraceName.Substring(0, 14), "yyyyMMddHHmmss", null);
				if (sTraceName.Length > 14)
					m_sTitle = sTraceName.Substring(14);
				else
					m_sTitle = string.Empty;
			}
			catch (Exception ex)
			{
				// The exception is deliberately swallowed; the type call only keeps the variable
				// referenced.
				ex.GetType();
				// A name shorter than 14 characters or not a valid timestamp keeps the whole name
				// as title with MinValue, which ToString then omits, so the file name still
				// round-trips.
				m_tTimeStamp = DateTime.MinValue;
				m_sTitle = sTraceName;
			}
		}
		#endregion
		#endregion

		#region Public properties

		/// <summary>Timestamp of the online trace (a read-only property).</summary>
		public DateTime TimeStamp
		{
			get { return m_tTimeStamp; }
		}

		/// <summary>A trace is listed by its title.</summary>
		public override string Caption
		{
			get { return Title; }
		}

		/// <summary>Title of the online trace (a read-only property).</summary>
		public string Title
		{
			get
			{
				// An empty or missing title is shown with the localized placeholder, but the file
				// name keeps the raw value.
				if (m_sTitle == null || m_sTitle == "")
					return Txt.Get("OnlineTrace_Untitled");
				else
					return m_sTitle;
			}
		}

		#endregion

		#region Public methods

		/// <summary>Save trace contents to the trace file.</summary>
		/// <param name="sTrace">Trace contents.</param>
		public void Save(string sTrace)
		{
			// The file name is derived from timestamp and title, so changing either after saving
			// makes Load and Delete look for a different file.
			string sTraceFilename = _MakeTraceFilename();
			try
			{
				using (Stream aStream = m_aModel.CreateFile(sTraceFilename, true))
				{
					// Trace text is written in code page 1252; characters outside it do not
					// survive a save and load.
					StreamWriter aWriter = new StreamWriter(aStream, g_aTraceEncoding);
					aWriter.Write(sTrace);
					aWriter.Close();
					aStream.Close();
				}
			}
			catch (Exception ex)
			{
				// Write failures are ignored, so a trace may be listed without a file behind it.
				ex.GetType();
			}
		}

		/// <summary>The wallet of the trace.</summary>
		public Model Model
		{
			get { return m_aModel; }
		}

		/// <summary>The docket lines of the trace (see LoadTraceData).</summary>
		public OnlineDocketItems DocketItems
		{
			get { return LoadTraceData().DocketItems; }
		}

		/// <summary>
		/// The trace text and the docket lines in it: a run writes each docket line as
		/// "#### " + icon text + ": " + text (see OnlineScript).
		/// </summary>
		public OnlineTraceData LoadTraceData()
		{
			string sTrace = Load() ?? "";
			OnlineDocketItems vItems = new OnlineDocketItems();
			foreach (string sLine in sTrace.Split(new string[] { Model.CRLF }, StringSplitOptions.None))
			{
				if (!sLine.StartsWith("#### "))
					continue;
				// None first: the icons without a text of their own are written with its text
				List<OnlineDocketIcon> vIcons = new List<OnlineDocketIcon>((OnlineDocketIcon[])Enum.GetValues(typeof(OnlineDocketIcon)));
				vIcons.Remove(OnlineDocketIcon.None);
				vIcons.Insert(0, OnlineDocketIcon.None);
				foreach (OnlineDocketIcon nIcon in vIcons)
				{
					string sPrefix = "#### " + OnlineDocketIconText.FromValue(nIcon) + ": ";
					if (sLine.StartsWith(sPrefix))
					{
						vItems.Add(new OnlineDocketItem(nIcon, sLine.Substring(sPrefix.Length)));
						break;
					}
				}
			}
			return new OnlineTraceData(vItems, sTrace);
		}

		/// <summary>Read trace contents from the trace file.</summary>
		/// <returns>The trace contents.</returns>
		public string Load()
		{
			string sTraceFilename = _MakeTraceFilename();
			string sTrace = null;
			try
			{
				using (Stream aStream = m_aModel.OpenFile(sTraceFilename))
				{
					StreamReader aReader = new StreamReader(aStream, g_aTraceEncoding);
					sTrace = aReader.ReadToEnd();
					aReader.Close();
				}
			}
			catch (Exception ex)
			{
				ex.GetType();
				// Ignore exception and just return null
			}
			// Null means the file could not be opened or read.
			return sTrace;
		}

		/// <summary>Delete the online trace.</summary>
		public void Delete()
		{
			string sTraceFilename = _MakeTraceFilename();
			try
			{
				// Delete failures are ignored; the list entry is removed by the caller regardless.
				m_aModel.DeleteFile(sTraceFilename);
			}
			catch (Exception ex)
			{
				ex.GetType();
			}
		}
		#endregion

		#region Private methods
		#region (public) CompareTo (method) - Compare two online traces
		// Implement IComparable

		/// <summary>Compare two online traces.</summary>
		/// <param name="aObject">The online trace to compare to.</param>
		/// <returns>Values below 0 indicate that this object is newer and should be displayed higher in the list.</returns>
		public override int CompareTo(object aObject)
		{
			OnlineTrace aTrace = aObject as OnlineTrace;
			if (aTrace == null)
				return 1;
			// Negated so newer timestamps sort first; a non-trace compares as greater and goes to
			// the end.
			return -m_tTimeStamp.CompareTo(aTrace.TimeStamp);
		}
		#endregion
		#region (public) ToString (method) - Convert trace to string, or rather make a filename
		/// <summary>Convert online trace info to string for storing as filename.</summary>
		/// <returns>The resulting online trace info as a string.</returns>
		public override string ToString()
		{
			string sTrace = "";
			if (m_tTimeStamp > DateTime.MinValue)
				sTrace += m_tTimeStamp.ToString("yyyyMMddHHmmss", null);

			if (m_sTitle != null)
				sTrace += m_sTitle;

			// The limit counts bytes of UTF-8, not characters. First cut to 54 characters, then
			// drop one character at a time until the UTF-8 form is at most 54 bytes.
			if (sTrace.Length > MAXTRACEFILENAMELEN)
			{
				sTrace = sTrace.Substring(0, MAXTRACEFILENAMELEN);

				// Make sure the UTF-8 encoded name fits into
				// the limited filename length on some systems
				while (true)
				{
					bool bIsUnicode = false;
					byte[] bTypeCode = Encoding.UTF8.GetBytes(sTrace);
					if (bTypeCode.Length > MAXTRACEFILENAMELEN)
						bIsUnicode = true;

					if (! bIsUnicode)
						break;

					// Multi-byte characters make the name too long, shorten by one character
					sTrace = sTrace.Substring(0, sTrace.Length - 1);
				}
			}
			return sTrace;
		}
		#endregion
		#region (private) _MakeTraceFilename (method) - Make filename for online trace
		/// <summary>Make filename for online trace.</summary>
		/// <returns>The trace filename as a relative path under the <see cref="Model.ModelDirectory" /> directory.</returns>
		private string _MakeTraceFilename()
		{
			// Relative to the model directory, always inside the traces subdirectory.
			return OnlineTraces.TRACESDIR + Path.DirectorySeparatorChar + ToString();
		}
		#endregion
		#endregion

		#region Private constants

		/// <value>Max length of a trace filename.</value>
		private const int MAXTRACEFILENAMELEN = 54;
		#endregion
		#region Private member variables

		/// <value>Encoding of trace files.</value>
		private static Encoding g_aTraceEncoding = CodePagesEncodingProvider.Instance.GetEncoding(1252);

		/// <value>Current model.</value>
		private Model m_aModel;

		/// <value>Online trace timestamp.</value>
		private DateTime m_tTimeStamp;

		/// <value>Online trace user-supplied title.</value>
		private string m_sTitle;
		#endregion
	}

	/// <summary>
	/// A trace read back: its text and its docket lines.
	/// </summary>
	public class OnlineTraceData
	{
		public OnlineTraceData(OnlineDocketItems vDocketItems, string sTraceText)
		{
			DocketItems = vDocketItems;
			TraceText = sTraceText;
		}

		public OnlineDocketItems DocketItems { get; private set; }
		public string TraceText { get; private set; }
	}
}
