/*
 * Maps the four SEPA sequence type codes to texts looked up through Txt.Get, and turns three-digit
 * extended text keys into those codes. GetAllDescriptions passes each entry of GetAllCodes through
 * GetDescription, so both arrays share one order and index i of each refers to the same code.
 */
using System;

namespace Galvira.FinModel
{
    public static class SepaSequenceTypeConverter
    {
        public static string GetDescription(string sSeqTp)
        {
            switch(sSeqTp)
            {
		        case "OOFF" : // Einmalige Lastschrift
                    return Galvira.Util.Txt.Get("SepaSequenceType_OOFF");
		        case "FRST" : // Erste  von wiederkehrenden Lastschriften
                    return Galvira.Util.Txt.Get("SepaSequenceType_FRST");
                case "RCUR" : // Wiederkehrende Lastschrift
                    return Galvira.Util.Txt.Get("SepaSequenceType_RCUR");
                case "FNAL" : // Letzte von wiederkehrenden Lastschriften
                    return Galvira.Util.Txt.Get("SepaSequenceType_FNAL");
            }

            // Any other code, null included, gets null rather than a fallback text.
            return null;
        }

        public static string[] GetAllCodes()
        {
            return new string[] {"OOFF", "FRST", "RCUR", "FNAL"};
        }

        public static string[] GetAllDescriptions()
        {
            string[] sCodeArray = GetAllCodes();
            string[] sDescArray = new string[sCodeArray.Length];
            for(int i = 0; i < sCodeArray.Length; ++i)
            {
                // For example, index 1 holds the text for FRST.
                sDescArray[i] = GetDescription(sCodeArray[i]);
            }
            return sDescArray;
        }
        

	    /// <summary>
        /// Convert the 3-digit extended TextKey into a SEPA Sequence Type
        /// </summary>
        /// <param name="sTextKeyExt"></param>
        /// <returns></returns>
        internal static string FromTextKeyExt(string sTextKeyExt)
        {
	        // Key 991 gives FRST and 993 gives OOFF, so the key order differs from the order of
	        // GetAllCodes.
	        switch(sTextKeyExt)
	        {
                case "991":
                    return "FRST";
                case "992":
                    return "RCUR";
                case "993":
                    return "OOFF";
                case "994":
                    return "FNAL";
	        }
	        // Unknown or null keys fall through to here, so the result can be null.
	        return null;
        }


    }
}
