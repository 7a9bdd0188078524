/*
 * Converts each PaymtMenuItemType value to a fixed uppercase name that matches its enum
 * identifier, and converts such a name back to the enum value. The two switches mirror each other,
 * so GetItemType(GetItemName(x)) returns x for every value listed in both. A new enum member needs
 * a case in both methods. If it is missing, GetItemName returns null for it and GetItemType reads
 * its name back as DIVIDER.
 */
using Galvira.Json;



using Galvira.FinModel;

using Galvira.Sepa;

using Galvira.Forms;

using Galvira.AppBase;

namespace Galvira.BankingForms;


/// <summary>
/// Holds no state, so both conversions can be called from any code without setup; GetItemName is an
/// extension method, so it can be written as nType.GetItemName().
/// </summary>
public static class PaymtMenuItemTypeConverter
    {
        /// <summary>
        /// Gets the item name of the passed PaymtMenuItemType
        /// </summary>
        ///
        /// <param name="nPaymtMenuItemType">type of menu item</param>
        ///
        /// <returns>name of the menu item type (e.g. "DIVIDER", "PAYEE", "REMITTCLASSIC").</returns>
        ///
        public static string GetItemName(this PaymtMenuItemType nPaymtMenuItemType)
        {
            // Starts as null and stays null when the switch has no case for the value, for example
            // an integer cast to PaymtMenuItemType that is not a declared member; callers then
            // receive null rather than an exception.
            string sItemName = null;

            // There is no default branch, so an unmatched value leaves sItemName unchanged.
            switch (nPaymtMenuItemType)
            {
                case PaymtMenuItemType.DIVIDER:
                    sItemName = "DIVIDER";
                    break;

                case PaymtMenuItemType.PAYEE:
                    sItemName = "PAYEE";
                    break;

                case PaymtMenuItemType.PAYER:
                    sItemName = "PAYER";
                    break;

                case PaymtMenuItemType.STMTENTRY:
                    sItemName = "STMTENTRY";
                    break;

                case PaymtMenuItemType.PAYMTEXPENSE:
                    sItemName = "PAYMTEXPENSE";
                    break;

                case PaymtMenuItemType.PAYMTINCOME:
                    sItemName = "PAYMTINCOME";
                    break;

                case PaymtMenuItemType.STOEXPENSE:
                    sItemName = "STOEXPENSE";
                    break;

                case PaymtMenuItemType.STOINCOME:
                    sItemName = "STOINCOME";
                    break;

                case PaymtMenuItemType.SEPAREMITT:
                    sItemName = "SEPAREMITT";
                    break;

                case PaymtMenuItemType.SETUPSTANDINGORDER:
                    sItemName = "SETUPSTANDINGORDER";
                    break;

                case PaymtMenuItemType.SEPADIRDEB:
                    sItemName = "SEPADIRDEB";
                    break;

                case PaymtMenuItemType.SETUPSTANDINGDIRDEB:
                    sItemName = "SETUPSTANDINGDIRDEB";
                    break;

                case PaymtMenuItemType.INTREMITT:
                    sItemName = "INTREMITT";
                    break;

                case PaymtMenuItemType.BREAKBATCH:
                    sItemName = "BREAKBATCH";
                    break;

                case PaymtMenuItemType.SENDBATCH:
                    sItemName = "SENDBATCH";
                    break;

                case PaymtMenuItemType.BULKSUBMIT:
                    sItemName = "BULKSUBMIT";
                    break;

                case PaymtMenuItemType.REMITTSHINY:
                    sItemName = "REMITTSHINY";
                    break;

                case PaymtMenuItemType.REMITTRECLASS:
                    sItemName = "REMITTRECLASS";
                    break;

                case PaymtMenuItemType.REMITTINSTPAYMT:
                    sItemName = "REMITTINSTPAYMT";
                    break;

                case PaymtMenuItemType.REMITTQR:
                    sItemName = "REMITTQR";
                    break;

                case PaymtMenuItemType.REMITTPHOTO:
                    sItemName = "REMITTPHOTO";
                    break;

                case PaymtMenuItemType.REMITTPREPAIDLOAD:
                    sItemName = "REMITTPREPAIDLOAD";
                    break;

                case PaymtMenuItemType.REMITTCUSTMSG:
                    sItemName = "REMITTCUSTMSG";
                    break;

                case PaymtMenuItemType.REMITTCLASSIC:
                    sItemName = "REMITTCLASSIC";
                    break;

                case PaymtMenuItemType.REMITTSWISS:
                    sItemName = "REMITTSWISS";
                    break;

                case PaymtMenuItemType.REMITTWORLD:
                    sItemName = "REMITTWORLD";
                    break;

            }

            // Example: PaymtMenuItemType.REMITTQR yields "REMITTQR", which GetItemType turns back
            // into REMITTQR.
            return sItemName;
        }


        /// <summary>
        /// Gets the PaymtMenuItemType for the passed item name
        /// </summary>
        ///
        /// <param name="sItemName">name of the menu item, e.g. "PAYEE" or "REMITTCLASSIC"</param>
        ///
        /// <returns>menu item type.</returns>
        ///
        public static PaymtMenuItemType GetItemType(string sItemName)
        {
            // DIVIDER is the fallback result, so an unknown, misspelled or null name cannot be
            // told apart from a real "DIVIDER" by looking at the return value alone.
            PaymtMenuItemType nPaymtMenuItemType = PaymtMenuItemType.DIVIDER;

            // String switch matching is exact and case-sensitive: "payee" or " PAYEE" match no
            // case and give DIVIDER; a null sItemName also matches no case and gives DIVIDER
            // without throwing.
            switch (sItemName)
            {
                case "DIVIDER":
                    nPaymtMenuItemType = PaymtMenuItemType.DIVIDER;
                    break;

                case "PAYEE":
                    nPaymtMenuItemType = PaymtMenuItemType.PAYEE;
                    break;

                case "PAYER":
                    nPaymtMenuItemType = PaymtMenuItemType.PAYER;
                    break;

                case "STMTENTRY":
                    nPaymtMenuItemType = PaymtMenuItemType.STMTENTRY;
                    break;

                case "PAYMTEXPENSE":
                    nPaymtMenuItemType = PaymtMenuItemType.PAYMTEXPENSE;
                    break;

                case "PAYMTINCOME":
                    nPaymtMenuItemType = PaymtMenuItemType.PAYMTINCOME;
                    break;

                case "STOEXPENSE":
                    nPaymtMenuItemType = PaymtMenuItemType.STOEXPENSE;
                    break;

                case "STOINCOME":
                    nPaymtMenuItemType = PaymtMenuItemType.STOINCOME;
                    break;

                case "SEPAREMITT":
                    nPaymtMenuItemType = PaymtMenuItemType.SEPAREMITT;
                    break;

                case "SETUPSTANDINGORDER":
                    nPaymtMenuItemType = PaymtMenuItemType.SETUPSTANDINGORDER;
                    break;

                case "SEPADIRDEB":
                    nPaymtMenuItemType = PaymtMenuItemType.SEPADIRDEB;
                    break;

                case "SETUPSTANDINGDIRDEB":
                    nPaymtMenuItemType = PaymtMenuItemType.SETUPSTANDINGDIRDEB;
                    break;

                case "INTREMITT":
                    nPaymtMenuItemType = PaymtMenuItemType.INTREMITT;
                    break;

                case "BREAKBATCH":
                    nPaymtMenuItemType = PaymtMenuItemType.BREAKBATCH;
                    break;

                case "SENDBATCH":
                    nPaymtMenuItemType = PaymtMenuItemType.SENDBATCH;
                    break;

                case "BULKSUBMIT":
                    nPaymtMenuItemType = PaymtMenuItemType.BULKSUBMIT;
                    break;

                case "REMITTSHINY":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTSHINY;
                    break;

                case "REMITTRECLASS":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTRECLASS;
                    break;

                case "REMITTINSTPAYMT":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTINSTPAYMT;
                    break;

                case "REMITTQR":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTQR;
                    break;

                case "REMITTPHOTO":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTPHOTO;
                    break;

                case "REMITTPREPAIDLOAD":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTPREPAIDLOAD;
                    break;

                case "REMITTCUSTMSG":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTCUSTMSG;
                    break;

                case "REMITTCLASSIC":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTCLASSIC;
                    break;

                case "REMITTSWISS":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTSWISS;
                    break;

                case "REMITTWORLD":
                    nPaymtMenuItemType = PaymtMenuItemType.REMITTWORLD;
                    break;

            }

            // Example: "REMITTSWISS" returns REMITTSWISS, while "REMITT_SWISS" falls through every
            // case and returns DIVIDER.
            return nPaymtMenuItemType;
        }
    }
