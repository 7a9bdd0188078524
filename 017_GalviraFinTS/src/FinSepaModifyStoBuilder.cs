using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinTS {
  public class FinSepaModifyStoBuilder : FinSepaStoBuilder {
    //------------------------------------------------------------------------
    public FinSepaModifyStoBuilder(FinContact aContact)
      : base(aContact) {

      // HKCDN is answered with HICDNS; these parameters describe which parts of a standing order
      // the bank allows to change.
      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKCDN", "HICDNS", 1, 300, true),
      };
      Init(oInfos);
    }

    /// <summary>
    /// Feature is only supported if the maximum number of possible modifications is greater than zero.
    /// </summary>
    protected override bool ScheduledDateSupported {
      // Scheduled modifications are offered only when the bank allows at least one; zero or a
      // missing value disables the feature.
      get { return(MaxScheduledModifications > 0); }
    }

    /// <summary>
    /// The number of planned modifications that can be entered and transferred in one message is restricted.
    /// </summary>
    public int MaxScheduledModifications {
      get { return GetIntegerParameter(1); }
    }

    /// <summary>
    /// Distance between the day on which the submission occurs
    /// </summary>
    /// <remarks>
    /// and the earliest execution date of the standing order.
    /// </remarks>
    public int MinLeadTime {
      get { return GetIntegerParameter(2); }
    }

    /// <summary>
    /// Distance between the day on which the submission occurs
    /// </summary>
    /// <remarks>
    /// and the latest execution date of the standing order.
    /// </remarks>
    public int MaxLeadTime {
      get { return GetIntegerParameter(3); }
    }

    /// <summary>
    /// For monthly available periods - specification of the transferable year-month combinations
    /// </summary>
    public string PeriodLenInMonths {
      // Parameters 13 to 16 are passed through as raw strings without parsing.
      get { return GetStringParameter(13); }
    }

    /// <summary>
    /// Possible values describing the execution days of the orders when monthly periods were specified
    /// </summary>
    public string MonthDaysAvailable {
      get { return GetStringParameter(14); }
    }

    /// <summary>
    /// For weekly available periods: specification of the transferable weeks
    /// </summary>
    public string PeriodLenInWeeks {
      get { return GetStringParameter(15); }
    }

    /// <summary>
    /// Possible values describing the execution days of the orders if weekly periods are specified
    /// </summary>
    public string WeekDaysAvailable {
      get { return GetStringParameter(16); }
    }

    /// <summary>
    /// Parameters 4 to 12 are per-field flags saying whether the bank accepts a change to that
    /// field of the standing order.
    /// </summary>
    public bool PayeeAcctModifiable {
      get { return GetBoolParameter(4); }
    }

    public bool PayeeNameModifiable {
      get { return GetBoolParameter(5); }
    }

    public bool AmtModifiable {
      get { return GetBoolParameter(6); }
    }

    public bool PaymtPurposeModifiable {
      get { return GetBoolParameter(7); }
    }

    public bool FirstScheduledDateMod {
      get { return GetBoolParameter(8); }
    }

    public bool TimeUnitModifiable {
      get { return GetBoolParameter(9); }
    }

    public bool PeriodLenModifiable {
      get { return GetBoolParameter(10); }
    }

    public bool ExecDayModifiable {
      get { return GetBoolParameter(11); }
    }

    public bool LastScheduledDateModif {
      get { return GetBoolParameter(12); }
    }
    //------------------------------------------------------------------------
  }
}
