using System;

namespace Galvira.FinModel
{
	/// <summary>
	/// Static class that helps with ISO-20022 Purpose Code conversions.
	/// </summary>
	public static class SepaPurposeCodeConverter
	{
        /// <summary>
        /// Get the description for the SEPA PurposeCode
        /// </summary>
        /// <param name="sPurpCd"></param>
        /// <returns>The description with the purposecode preprended.</returns>
        public static string GetDescription(string sPurpCd)
        {
            // The code is always prepended, even when no description is known, so the result is
            // never empty. For example "SALA" gives "SALA: " followed by the text for
            // SepaPurposeCode_SALA.
            string sDesc = sPurpCd + ": ";

            switch(sPurpCd)
            {
                case "RINP" :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_RINP");
                    break;
                case "BONU" :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_BONU");
                    break;
                case "PENS" :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_PENS");
                    break;
                // PAYR shares the SALA text, so both codes show the same description.
                case "PAYR" :
                case "SALA" :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_SALA");
                    break;
                case "GOVT" :
                // BENE and SSBE are shown with the GOVT text.
                case "BENE" :  // beneficiary payment (social security or war disability payment)
                case "SSBE" :  // social security payment
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_GOVT");
                    break;
                case "CBFF" :
                case "CBFR" :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_CBFF");
                    break;
                case "CHAR" :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_CHAR");
                    break;
                // Null or unrecognised codes still get the code prefix and the unknown text. A
                // null code gives ": " followed by that text.
                default :
                    sDesc += Galvira.Util.Txt.Get("SepaPurposeCode_Unknown");
                    break;
            }

            return sDesc;
        }

        /// <summary>
        /// Provides the purpose code strings of the ones that are not country specific.
        /// </summary>
        /// <remarks>
        /// Excludes all codes in the GOVT category.
        /// 
        /// The subjective purpose code "OTHR" is also excluded since that would only be useful for the payer.
        /// The decision is to choose one of the other below if applicable
        /// </remarks>
        /// <returns></returns>
        public static string[] GetAllCodes()
        {
            // CBFR is listed separately even though it shows the CBFF description, so two entries
            // share the same text.
            return new string[] {"CHAR", "BONU", "SALA", "CBFF", "CBFR"};
        }

        /// <summary>
        /// The result is parallel to GetAllCodes: entry i describes code i.
        /// </summary>
        public static string[] GetAllDescriptions()
        {
            string[] sCodeArray = GetAllCodes();
            string[] sDescArray = new string[sCodeArray.Length];
            for(int i = 0; i < sCodeArray.Length; ++i)
            {
                sDescArray[i] = GetDescription(sCodeArray[i]);
            }
            return sDescArray;
        }


	    /// <summary>
        /// Convert the 2-digit TextKey into a SEPA PurposeCode
        /// </summary>
        /// <param name="sTextKey"></param>
        /// <returns></returns>
        public static string FromTextKey(string sTextKey)
        {
	        // Only these legacy text keys map to a code. Any other key, including null, gives null
	        // rather than a default code.
	        switch(sTextKey)
	        {
		    case "52" :
                return "RINP";
		    case "53" : // Gehaltszahlung
                return "SALA";
		    case "54" :
                return "CBFF";
		    // GOVT is returned here although GetAllCodes leaves it out, so a mapped key can
		    // produce a code that is not in that list.
		    case "56" : // Finanzamtszahlung
                return "GOVT";
		    case "69" :
                return "CHAR";
	        }

	        return null;
        }

    }

}
