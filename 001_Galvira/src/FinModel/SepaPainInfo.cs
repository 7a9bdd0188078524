/*
 * Pairs one SepaWellKnownMessageInfos value with a display text and a description, both looked up
 * through Txt in the constructor. It also offers two cached arrays of ten entries each: the
 * Pain001 values under AllCreditPainInfos and the Pain008 values under AllDebitPainInfos. An entry
 * creates its SepaMessageInfo only on the first MessageInfo read, so building the lists creates no
 * message infos. ToString returns the display text, so an entry can be put straight into a list
 * for display.
 */
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel
{
	internal class SepaPainInfo
	{
		public static SepaPainInfo[] AllCreditPainInfos
		{
			get
			{
				// The array is built on the first read. Every later read returns the same array,
				// so a change to an element is seen by all callers.
				if (g_vAllCreditPainInfos == null)
				{
					g_vAllCreditPainInfos = new SepaPainInfo[] {
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100109ZKA_BdbOeV23),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100102ZKA_BdbOeV23),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100103ZKA_BdbOeV2),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100102ZKA_BdbOeV2),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV3Ext),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV32),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV4Ext),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV5Ext),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100303),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00100202),
					};
				}
				return g_vAllCreditPainInfos;
			}
		}

		public static SepaPainInfo[] AllDebitPainInfos
		{
			get
			{
				// Cached in the same way as AllCreditPainInfos.
				if (g_vAllDebitPainInfos == null)
				{
					g_vAllDebitPainInfos = new SepaPainInfo[] {
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800303ZKA_BdbOeV23),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800202ZKA_BdbOeV23),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800202ZKA_BdbOeV2),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800101ZKA_BdbOeV2),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV3Ext),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV32),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV4Ext),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV5Ext),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800202),
						new SepaPainInfo(SepaWellKnownMessageInfos.Pain00800101),
					};
				}
				return g_vAllDebitPainInfos;
			}
		}


		public SepaPainInfo(SepaWellKnownMessageInfos nWellKnownMessageInfo)
		{
			m_nWellKnownMessageInfo = nWellKnownMessageInfo;
			// Each value picks a text key and a description key. Several values share a
			// description: Pain00800303ZKA_BdbOeV23 and Pain00100109ZKA_BdbOeV23 both use
			// SepaPainInfo_Specification_2_7, and the last two entries of each group use
			// SepaPainInfo_Generic.
			switch (nWellKnownMessageInfo)
			{
				// These are the Pain008 values of AllDebitPainInfos, in the same order as that
				// array.
				case SepaWellKnownMessageInfos.Pain00800303ZKA_BdbOeV23:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_008_003_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_7");
					break;
				case SepaWellKnownMessageInfos.Pain00800202ZKA_BdbOeV23:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_008_002_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_5");
					break;
				case SepaWellKnownMessageInfos.Pain00800202ZKA_BdbOeV2:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_008_002_01");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_4");
					break;
				case SepaWellKnownMessageInfos.Pain00800101ZKA_BdbOeV2:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_008_001_01");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_3");
					break;
				case SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV3Ext:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_008_001_02_003");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_6_0");
					break;
				case SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV32:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_008_001_02_002");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_5_0");
					break;
				case SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV4Ext:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_008_001_02_001");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_4_0");
					break;
				case SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV5Ext:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_008_001_01");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_3_2");
					break;
				case SepaWellKnownMessageInfos.Pain00800202:
					m_sItemText = Txt.Get("SepaPainInfo_Pain_008_001_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_Generic");
					break;
				case SepaWellKnownMessageInfos.Pain00800101:
					m_sItemText = Txt.Get("SepaPainInfo_Pain_008_001_01");
					m_sItemDesc = Txt.Get("SepaPainInfo_Generic");
					break;

				// These are the Pain001 values of AllCreditPainInfos, in the same order as that
				// array.
				case SepaWellKnownMessageInfos.Pain00100109ZKA_BdbOeV23:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_001_003_03");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_7");
					break;
				case SepaWellKnownMessageInfos.Pain00100102ZKA_BdbOeV23:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_001_002_03");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_5");
					break;
				case SepaWellKnownMessageInfos.Pain00100103ZKA_BdbOeV2:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_001_002_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_4");
					break;
				case SepaWellKnownMessageInfos.Pain00100102ZKA_BdbOeV2:
					m_sItemText = Txt.Get("SepaPainInfo_ZKA_Pain_001_001_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_Specification_2_3");
					break;
				case SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV3Ext:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_001_001_03_003");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_6_0");
					break;
				case SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV32:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_001_001_03_002");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_5_0");
					break;
				case SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV4Ext:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_001_001_03_001");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_4_0");
					break;
				case SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV5Ext:
					m_sItemText = Txt.Get("SepaPainInfo_AT_Pain_001_001_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_StuzzaRulebook_3_2");
					break;
				case SepaWellKnownMessageInfos.Pain00100303:
					m_sItemText = Txt.Get("SepaPainInfo_Pain_001_001_03");
					m_sItemDesc = Txt.Get("SepaPainInfo_Generic");
					break;
				case SepaWellKnownMessageInfos.Pain00100202:
					m_sItemText = Txt.Get("SepaPainInfo_Pain_001_001_02");
					m_sItemDesc = Txt.Get("SepaPainInfo_Generic");
					break;
				// A value without a case leaves ItemText and ItemDesc null, so ToString returns
				// null as well.
				default:
					break;
			}
		}


		public string ItemText
		{
			get { return m_sItemText; }
		}

		public string ItemDesc
		{
			get { return m_sItemDesc; }
		}

		public SepaWellKnownMessageInfos WellKnownMessageInfo
		{
			get { return m_nWellKnownMessageInfo; }
		}

		public SepaMessageInfo MessageInfo
		{
			get
			{
				// The object from SepaMessageInfo.Create is kept, so later reads return the same
				// one. A null result is not cached, and the next read calls Create again.
				if (m_aMessageInfo == null)
				{
					m_aMessageInfo = SepaMessageInfo.Create(m_nWellKnownMessageInfo);
				}
				return m_aMessageInfo;
			}
		}

		public override string ToString()
		{
			// List controls that show an entry through ToString display this text.
			return m_sItemText;
		}


		/// <summary>
		/// These three fields are set only in the constructor.
		/// </summary>
		private readonly string m_sItemText;
		private readonly string m_sItemDesc;
		private readonly SepaWellKnownMessageInfos m_nWellKnownMessageInfo;
		/// <summary>
		/// Null until MessageInfo is first read.
		/// </summary>
		private SepaMessageInfo m_aMessageInfo;

		/// <summary>
		/// Shared by all callers and null until the matching property is first read.
		/// </summary>
		private static SepaPainInfo[] g_vAllCreditPainInfos;
		private static SepaPainInfo[] g_vAllDebitPainInfos;
	}
}
