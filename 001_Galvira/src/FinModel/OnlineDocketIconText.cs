/*
 * Turns a docket line icon into its localized display text through Txt, with one text key per
 * known icon.
 */
namespace Galvira.FinModel
{
using Galvira.Util;

/// <summary>
/// Texts corresponding to docket line icons.
/// </summary>
public sealed class OnlineDocketIconText
{
	public static string FromValue(OnlineDocketIcon nIcon)
	{
		switch (nIcon)
		{
            case OnlineDocketIcon.Progress:     return Txt.Get("OnlineDocketIcon_Progress");
            case OnlineDocketIcon.Heading1:     return Txt.Get("OnlineDocketIcon_Heading1");
            case OnlineDocketIcon.Heading2:     return Txt.Get("OnlineDocketIcon_Heading2");
            case OnlineDocketIcon.SendRecv:     return Txt.Get("OnlineDocketIcon_SendRecv");
            case OnlineDocketIcon.Success:      return Txt.Get("OnlineDocketIcon_Success");
            case OnlineDocketIcon.Info:         return Txt.Get("OnlineDocketIcon_Info");
            case OnlineDocketIcon.Warning:      return Txt.Get("OnlineDocketIcon_Warning");
            case OnlineDocketIcon.Error:        return Txt.Get("OnlineDocketIcon_Error");
            case OnlineDocketIcon.Fatal:        return Txt.Get("OnlineDocketIcon_Fatal");
			// Any icon not matched above, including values outside the listed ones, gets the
			// "None" text.
			default:				            return Txt.Get("OnlineDocketIcon_None");
		}
	}
}
}
