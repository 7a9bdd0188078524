/*
 * Builds standing-order setup orders through segment HKCDE, registered with its HICDES entry in
 * version 1. It exposes the fields of that parameter entry: lead times as integers from positions
 * 2 and 3, and the period and day settings at 4 to 7 as raw, unparsed strings.
 */
using System;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    public class FinSepaSetupStoBuilder : FinSepaStoBuilder
    {
        public FinSepaSetupStoBuilder(FinContact aContact) : base(aContact)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKCDE", "HICDES", 1, 300, true)
            };
            Init(vSegInfos);
        }

        /// <summary>
        /// Only read by BuildSepaStoSegment for HKCDL and HKCDN segments, so for the HKCDE segment
        /// built here a schedule date is never written either way.
        /// </summary>
        protected override bool ScheduledDateSupported {
            get { return false; }
        }

        public int MinLeadTime {
            get { return GetIntegerParameter(2); }
        }

        public int MaxLeadTime {
            get { return GetIntegerParameter(3); }
        }

        public String PeriodLenInMonths {
            get { return GetStringParameter(4); }
        }

        public String MonthDaysAvailable {
            get { return GetStringParameter(5); }
        }

        public String PeriodLenInWeeks {
            get { return GetStringParameter(6); }
        }

        public String WeekDaysAvailable {
            get { return GetStringParameter(7); }
        }
    }
}
