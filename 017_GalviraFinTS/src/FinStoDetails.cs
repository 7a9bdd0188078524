/*
 * Holds the schedule of a standing order: first execution date, time unit, period length,
 * execution day and an optional last date. It passes a fixed name to its FinPersist base. The
 * setters only bound the numbers to 0..99, and Validate applies the stricter rules for each time
 * unit. WriteXml and ReadXml move the fields to and from XML elements in one fixed order.
 */
using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Provides the details of a standing order submitted to an account servicing bank:
    /// execute first time on
    /// time unit
    /// period length
    /// execution day
    /// last scheduled execution day
    /// </summary>
    public class FinStoDetails : FinPersist
    {
        private SwiftDate m_tExecuteFirstTimeOn;
        private FinStoTimeUnit m_nTimeUnit;
        /// <summary>
        /// Both this field and m_nExecDay use 0 for unset, and WriteXml leaves zero values out.
        /// </summary>
        private int m_nPeriodLen;
        private int m_nExecDay;
        private SwiftDate m_tLastScheduledDate;

        public FinStoDetails() :
            base("StandingOrder_Details")
        {
        }

        public SwiftDate ExecuteFirstTimeOn
        {
            get
            {
                return m_tExecuteFirstTimeOn;
            }
            set
            {
                m_tExecuteFirstTimeOn = value;
            }
        }

        public FinStoTimeUnit TimeUnit
        {
            get
            {
                return m_nTimeUnit;
            }
            set
            {
                m_nTimeUnit = value;
            }
        }

        public int PeriodLen
        {
            get
            {
                return m_nPeriodLen;
            }
            set
            {
                // The setter only checks 0..99; the tighter limits for each time unit are checked
                // only by Validate.
                if (value < 0 || value > 99) throw new ArgumentOutOfRangeException();
                m_nPeriodLen = value;
            }
        }

        public int ExecDay
        {
            get
            {
                return m_nExecDay;
            }
            set
            {
                if (value < 0 || value > 99) throw new ArgumentOutOfRangeException();
                m_nExecDay = value;
            }
        }

        public SwiftDate LastScheduledDate
        {
            get
            {
                return m_tLastScheduledDate;
            }
            set
            {
                m_tLastScheduledDate = value;
            }
        }

        /// <summary>
        /// Checks whether this FinStoDetails object contains valid contents.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool Validate()
        {
            // A first execution date is required whatever the time unit.
            if (m_tExecuteFirstTimeOn.IsNull) return false;

            switch (m_nTimeUnit)
            {
                case FinStoTimeUnit.Month:
					// Monthly orders need a period of 1 to 12 and an execution day of 1 to 31 or
					// 97 to 99; for example, day 40 fails and day 98 passes.
					if (m_nPeriodLen == 0 || m_nPeriodLen > 12) return false;
                    if (m_nExecDay == 0 || (m_nExecDay > 31 && m_nExecDay < 97)) return false;
                    break;
                case FinStoTimeUnit.Week:
					// Weekly orders need a period of 1 to 52 and an execution day of at most 7;
					// any other time unit makes the details invalid.
					if (m_nPeriodLen == 0 || m_nPeriodLen > 52) return false;
                    if (m_nExecDay > 7) return false;
                    break;
                default:
                    return false;
            }

            // The last scheduled date is optional, but when set it may not fall before the first
            // execution; equal dates pass.
            if (!m_tLastScheduledDate.IsNull && m_tLastScheduledDate < m_tExecuteFirstTimeOn) return false;

            return true;
        }

        public override void WriteXml(System.Xml.XmlWriter aXmlWriter)
        {
            if (aXmlWriter == null) throw new ArgumentNullException();

            if (!m_tExecuteFirstTimeOn.IsNull)
            {
                aXmlWriter.WriteElementString("Execute_FirstTimeOn",
                    m_tExecuteFirstTimeOn.ToString(SwiftDateFormat.ISO));
            }
            // The time unit is written as the single character given by its enum value, and it is
            // skipped when 0.
            if (m_nTimeUnit != 0)
                aXmlWriter.WriteElementString("TimeUnit", ((char)m_nTimeUnit).ToString());
            if (m_nPeriodLen != 0)
                aXmlWriter.WriteElementString("PeriodLen", 
                    System.Xml.XmlConvert.ToString(m_nPeriodLen));
            if (m_nExecDay != 0)
                aXmlWriter.WriteElementString("ExecDay", 
                    System.Xml.XmlConvert.ToString(m_nExecDay));
            if (!m_tLastScheduledDate.IsNull)
            {
                aXmlWriter.WriteElementString("LastScheduledDate",
                    m_tLastScheduledDate.ToString(SwiftDateFormat.ISO));
            }
        }

        public override void ReadXml(System.Xml.XmlReader aXmlReader)
        {
            if (aXmlReader == null) throw new ArgumentNullException();

            // Each element is tested once, in the order WriteXml writes them, so an element out of
            // that order is not picked up; absent elements leave their fields unchanged.
            if (aXmlReader.IsStartElement("Execute_FirstTimeOn"))
            {
                this.ExecuteFirstTimeOn = SwiftDate.Parse(
                        aXmlReader.ReadElementContentAsString(),
                        SwiftDateFormat.ISO);
            }
            if (aXmlReader.IsStartElement("TimeUnit"))
            {
                string sTimeUnit = aXmlReader.ReadElementContentAsString();
                // An empty element leaves TimeUnit unchanged; otherwise its first character is
                // cast back to the enum.
                if (sTimeUnit.Length > 0) this.TimeUnit = (FinStoTimeUnit)sTimeUnit[0];
            }
            if (aXmlReader.IsStartElement("PeriodLen"))
                this.PeriodLen = System.Xml.XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString());
            if (aXmlReader.IsStartElement("ExecDay"))
                this.ExecDay = System.Xml.XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString());
            if (aXmlReader.IsStartElement("LastScheduledDate"))
            {
                this.LastScheduledDate = SwiftDate.Parse(
                        aXmlReader.ReadElementContentAsString(),
                        SwiftDateFormat.ISO);
            }
        }
    }
}
