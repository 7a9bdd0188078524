using System;
using System.Collections;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Helpers of the forms for texts and lists of model objects.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Replaces the month placeholders of a purpose text as Paymt.PaymtPurposeReplacePlaceholders
		/// does: AM/JJJJ is this month, VM/JJJJ the one before and FM/JJJJ the next, as MM/yyyy.
		/// </summary>
		public static string ReplacePlaceholders(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return sText;
			DateTime tNow = DateTime.Today;
			return sText.Replace("AM/JJJJ", tNow.ToString(@"MM\/yyyy"))
				.Replace("VM/JJJJ", tNow.AddMonths(-1).ToString(@"MM\/yyyy"))
				.Replace("FM/JJJJ", tNow.AddMonths(1).ToString(@"MM\/yyyy"));
		}

		/// <summary>
		/// Removes each object from the collection it belongs to.
		/// </summary>
		public static void RemoveList(IEnumerable vObjects)
		{
			ArrayList vCopy = new ArrayList();
			foreach (object aObject in vObjects)
				vCopy.Add(aObject);
			foreach (ModelObject aObject in vCopy)
				aObject.Remove();
		}
	}
}
