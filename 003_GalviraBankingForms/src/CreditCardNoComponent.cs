/*
 * A text component for credit card numbers that keeps only digits and shows them in
 * space-separated groups of four. TrimText strips non-digits, and FormatText goes through
 * FormatCreditCardNo, which trims and then groups. TextInput maps the caret from the raw typed
 * text to its position in the grouped text. Validate adds a card-number check after the base
 * validation.
 */
using Galvira.Forms;
using Galvira.FinModel;
using System;
using System.Text;

namespace Galvira.BankingForms
{

public abstract class CreditCardNoComponent : FormTextBaseComponent
{
    //
    // Lifecycle
    //
    protected CreditCardNoComponent(FormPanelImpl aParentFormPanel) : base(aParentFormPanel)
    {
        MinLength = 12;
        MaxLength = 16;
    }
    
    //
    // FormTextBaseComponent Overrides
    //
    public override string TrimText(string sText)
    {
        // Null and empty input come back unchanged, so FormatCreditCardNo can still see null.
        if (String.IsNullOrEmpty(sText))
        {
            return sText;
        }
        
        StringBuilder sb = new StringBuilder();
        foreach (char ch in sText)
        {
            if (ch >= '0' && ch <= '9')
            {
                sb.Append(ch);
            }
        }

        return sb.ToString();
    }
    
    public override string FormatText(string sText)
    {
        return FormatCreditCardNo(sText);
    }

    public override string TextInput(string sText, ref int nCursorPosition)
    {
        // Counts the digits before the caret in the raw text, ignoring spaces and other
        // characters.
        int nCursorPositionPhys = 0;
        for (int i = 0; i < nCursorPosition; ++i)
        {
            char ch = sText[i];
            if (ch >= '0' && ch <= '9')
            {
                ++nCursorPositionPhys;
            }
        }
    
        // Adds one space for each complete group of four before the caret. Five digits give 5 +
        // 4/4 = 6, just after the first space. Four digits give 4 + 3/4 = 4, before the space.
        // Zero digits give 0, since -1/4 truncates to 0.
        nCursorPositionPhys += (nCursorPositionPhys - 1) / 4;
        
        string rFormatted = base.TextInput(sText, ref nCursorPosition);
        
        // The caret is clamped so it never goes past the end of the formatted text.
        if (nCursorPositionPhys > rFormatted.Length)
        {
            nCursorPositionPhys = rFormatted.Length;
        }

        // This overwrites any caret position the base TextInput wrote through the ref parameter.
        nCursorPosition = nCursorPositionPhys;
            
        return rFormatted;
    }

    public override bool Validate()
    {
        if (base.Validate() == false)
        {
            return false;
        }

        string sCreditCardNo = Text;
        // Empty text skips the card-number check; any requirement for a value is left to the base
        // validation.
        if (!String.IsNullOrEmpty(sCreditCardNo) && !Model.IsValidCreditCardNo(sCreditCardNo))
        {
            ErrorText = Txt.Get("CreditCardNoComponent_InvalidCreditCardNo");
            return false;
        }
        
        return true;
    }

    //
    // Implementation
    //
    protected string FormatCreditCardNo(string sCreditCardNo)
    {
        sCreditCardNo = TrimText(sCreditCardNo);
        
        if (sCreditCardNo != null)
        {
            //
            // Split in groups of 4 digits each
            //
            StringBuilder sb = new StringBuilder();
            // Groups are taken four digits at a time, with a short final group. For example, 13
            // digits become 1234 5678 9012 3, the last group having length min(4, 1) = 1.
            for (int i = 0; i < sCreditCardNo.Length; i += 4)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                
                int nGroupLength = Math.Min(4, sCreditCardNo.Length - i);
                sb.Append(sCreditCardNo, i, nGroupLength);
            }

            sCreditCardNo = sb.ToString();
        }
        
        return sCreditCardNo;
    }
}

} // namespace Galvira.BankingForms
