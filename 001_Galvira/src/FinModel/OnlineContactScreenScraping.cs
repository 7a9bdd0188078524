/*
 * Loads contacts whose data files sit in their own folder, one file per contact, and backs each
 * contact's properties with that file's data object. At startup AddAllContacts reads each file,
 * first lets the scraper loader claim it, then falls back to a bank-code switch to choose a
 * concrete subclass. Files that fail to load are deleted. Settings without a dedicated field are
 * kept as string attributes, and flags fall back to the base default when unset. A contact gets a
 * new GUID-named file on its first save.
 */
using System;
using System.IO;
using Galvira.Util;
using Galvira.AppBase;
using Galvira.Swift;
using Galvira.FinTS;

namespace Galvira.FinModel {
public abstract class OnlineContactScreenScraping: OnlineContact {

    // Members

    private const string CONTACTSFOLDERNAME= "ContactsHTML";
    /// <summary>
    /// Holds every persisted value; most properties below only read and write through it.
    /// </summary>
    private OnlineContactData m_aContactData;

    // --------

    // Construction

    internal static void AddAllContacts (Model aModel)
        {
        string[] vsFiles= aModel.GetFiles (CONTACTSFOLDERNAME);
        foreach (string sFile in vsFiles)
            {
            OnlineContactData oData= new OnlineContactData (aModel);
            string sFileName= CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + sFile;
            // A file that fails to load is deleted rather than skipped.
            if (oData.Load (sFileName))
                {
                // A contact of a Galvira.Scraper scraper is known by its stored scraper contact.
                OnlineContactScreenScraping oContact= OnlineContactScraper.Load (aModel, oData);
                // The bank-code switch runs only when the scraper loader returns null; with an
                // unknown bank code the contact stays null and is not added, but its file is kept.
                if (oContact == null)
                switch (oData.BankCode)
                    {
                    case "01005000":
                        oContact= new OnlineContactPayPal (aModel, oData);
                        break;
                    case "10050000":
                        oContact= new OnlineContactLbb (aModel, oData);
                        break;
                    }
                if (oContact != null)
                    aModel.Contacts.AddContact (oContact);
                }
            else
                {
                aModel.DeleteFile (sFileName);
                }
            }
        return;
        }

    // --------

    // Construction

    protected OnlineContactScreenScraping (Model aModel, OnlineContactData aContactData) : base (aModel)
        {
        m_aContactData= aContactData;
        }

    // --------

    // Public methods

    public new bool Save()
        {
        string sFileName= m_aContactData.Filename;
        // An empty or null file name marks a contact never saved, which gets a new GUID-named file
        // in the folder.
        if (sFileName == null  ||  sFileName == "")
            {
            Guid gContact= Util.GenerateGuid();
            sFileName= CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + gContact.ToString();
            return m_aContactData.SaveAs (sFileName);
            }
        else
            {
            return m_aContactData.Save();
            }
        }

    // --------

    // Properties

    protected OnlineContactData ContactData { get { return m_aContactData; } }

    public override string ContactName { 
        get { 
            return m_aContactData.ContactName;
            }
        set {
            m_aContactData.ContactName= value;
            }
        }

    public override string BankCode { 
        get { 
            return m_aContactData.BankCode;
            }
        set {
            m_aContactData.BankCode= value;
            }
        }

    public override string UserID { 
        get { 
            return m_aContactData.UserID;
            }
        set {
            m_aContactData.UserID= value;
            }
        }

    public override string CustomerID { 
        get { 
            return m_aContactData.CustomerID;
            }
        set {
            m_aContactData.CustomerID= value;
            }
        }

    protected override string Pin { 
        get { 
            return m_aContactData.Pin;
            }
        set {
            m_aContactData.Pin= value;
            }
        }

    protected override OnlineContactPinState PinState { 
        get {
            // Stored as the integer text of the enum, so "2" reads back as
            // (OnlineContactPinState)2; a missing attribute gives Null, and non-numeric text makes
            // int.Parse throw.
            OnlineContactPinState eState= OnlineContactPinState.Null;
            string sState= m_aContactData.GetAttribute ("PinState");
            if (sState != null)
                eState= (OnlineContactPinState)int.Parse (sState);
            return eState;
            }
        set {
            int i= (int)value;
            m_aContactData.SetAttribute ("PinState", i.ToString());
            }
        }

    public override string Internet { 
        get {
            return m_aContactData.Internet;
            }
        set {
            m_aContactData.Internet= value;
            }
        }

    public override int Version { 
        get { 
            return m_aContactData.Version;
            }
        set {
            m_aContactData.Version= value;
            }
        }

    public override string TanProcedure { 
        // No support for TAN procedures
        get { 
            // No value is stored, so a set TAN procedure reads back as null.
            return null;
            }
        set {
            }
        }

    public override OnlineContactSecurityMediaType SecurityMediaType { 
        // No support for TAN media
        get { 
            return OnlineContactSecurityMediaType.None;
            }
        }

    public override string SecurityMediaID { 
        // No support for TAN media
        get { 
            return null;
            }
        set {
            }
        }

    public override OnlineContactProtocol Protocol { 
        get { 
            return OnlineContactProtocol.ScreenScraping;
            }
        }

    public sealed override OnlineContact ParentContact { 
        get { 
            return null;
            }
        }

    protected override bool LikelyNumericPIN { 
        get {
            string sNumericPIN= m_aContactData.GetAttribute ("_LikelyNumericPIN");
            // Only the exact texts "true" and "false" count; a missing or other value uses the
            // base default.
            switch (sNumericPIN)
                {
                case "true":    return true;
                case "false":   return false;
                default:        return base.LikelyNumericPIN;
                }            
            }
        set {
            string sNumericPIN= value ? "true" : "false";
            // Writes only when the stored text differs, so setting an unchanged value leaves the
            // data untouched.
            if (m_aContactData.GetAttribute ("_LikelyNumericPIN") != sNumericPIN)
                m_aContactData.SetAttribute ("_LikelyNumericPIN", sNumericPIN);
            }
        }

    public override bool ForceAlphaPIN { 
        get {
            string sAlphaPIN= m_aContactData.GetAttribute ("_ForceAlphaPIN");
            switch (sAlphaPIN)
                {
                case "true":    return true;
                case "false":   return false;
                default:        return base.ForceAlphaPIN;
                }            
            }
        set {
            string sAlphaPIN= value ? "true" : "false";
            if (m_aContactData.GetAttribute ("_ForceAlphaPIN") != sAlphaPIN)
                m_aContactData.SetAttribute ("_ForceAlphaPIN", sAlphaPIN);
            }
        }

    public override bool ForceAlphaTAN { 
        get {
            string sAlphaTAN= m_aContactData.GetAttribute ("_ForceAlphaTAN");
            switch (sAlphaTAN)
                {
                case "true":    return true;
                case "false":   return false;
                default:        return base.ForceAlphaTAN;
                }            
            }
        set {
            string sAlphaTAN= value ? "true" : "false";
            if (m_aContactData.GetAttribute ("_ForceAlphaTAN") != sAlphaTAN)
                m_aContactData.SetAttribute ("_ForceAlphaTAN", sAlphaTAN);
            }
        }

    // --------

    // Overrides

    protected override void OnSave()
        {
        // Runs the Save hidden by "new" above; its success result is dropped.
        Save();
        }

    protected override void OnDelete()
        // Delete self from persistent store.
        {
        // Removal from the persistent store is left to the data object.
        m_aContactData.Delete();
        return;
        }

    } // class
} // namespace
