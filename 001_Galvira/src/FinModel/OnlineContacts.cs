using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Android.Content;

using Galvira.AppBase;
using Galvira.Util;

namespace Galvira.FinModel
{
    /// <summary>
    /// Represents the collection of contacts.
    /// </summary>
    public class OnlineContacts : IEnumerable
    {
        /// <summary>
        /// Raised when a form changed a contact (FireChanged), when a contact comes into the list
        /// or leaves it, and when the list is read again.
        /// </summary>
        public event EventHandler Changed;

        private Model                   m_aModel;
        private ArrayList               m_vContacts;
        private OnlineContactFactoryFinTS   m_aFactoryFinTS;
        private OnlineContactFactoryEbics   m_aFactoryEBICS;

        internal OnlineContacts(Model aModel)
        {
            m_aModel       = aModel;
            m_vContacts    = new ArrayList();
            m_aFactoryFinTS = new OnlineContactFactoryFinTS(m_aModel);
            m_aFactoryEBICS = new OnlineContactFactoryEbics(m_aModel);

        }

        public OnlineContactFactoryFinTS FactoryFinTS
        {
            get { return m_aFactoryFinTS; }
        }

        public OnlineContactFactoryEbics FactoryEBICS
        {
            get { return m_aFactoryEBICS; }
        }

        public Model Model
        {
            get { return m_aModel; }
        }

        public int Count
        {
            get { return m_vContacts.Count; }
        }

        public OnlineContact this[int nContactIndex]
        {
            get { return (OnlineContact) m_vContacts[nContactIndex]; }
        }

        /// <summary>
        /// Counts distinct bank codes; two contacts at the same bank count once.
        /// </summary>
        public int BankCodeCount
        {
            get
            {
                ArrayList       vBankCodes = new ArrayList(m_vContacts.Count);
                string          sBankCode;

                foreach (OnlineContact aContact in m_vContacts)
                {
                    sBankCode = aContact.BankCode;
                    if (!vBankCodes.Contains(sBankCode))
                    {
                        vBankCodes.Add(sBankCode);
                    }
                }

                return vBankCodes.Count;
            }
        }

        /// <summary>
        /// Only synchronised FinTS contacts count; screen-scraping contacts are never "ready".
        /// </summary>
        public bool ContainsReadyBankCode(string sBankCode)
        {
            OnlineContactFinTS  aContactFinTS;

            foreach (OnlineContact aContact in m_vContacts)
            {
                aContactFinTS = aContact as OnlineContactFinTS;
                if (aContactFinTS != null)
                {
                    if (aContactFinTS.BankCode == sBankCode && aContactFinTS.WasSynchronised)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The match ignores case, matching the uniqueness rule in AddContact.
        /// </summary>
        public OnlineContact FindContact(string sContactName)
        {
        	OnlineContact     aContact;
            int         nResult;

            for (int ii = 0; ii < m_vContacts.Count; ii++)
            {
                aContact = (OnlineContact) m_vContacts[ii];
                nResult  = String.Compare(aContact.ContactName, sContactName, true);
                if (nResult == 0)
                {
                    return aContact;
                }
            }

            return null;
        }

        public bool Exists(string sContactName)
        {
            return FindContact(sContactName) != null;
        }

        /// <summary>
        /// Inserts before the first name that sorts after the new one, which keeps the list sorted.
        /// Returns false, and adds nothing, if the name already exists in any letter case.
        /// </summary>
        internal bool AddContact(OnlineContact aContact)
        {
           OnlineContact  aPresentContact;
            int         nResult;
            int         nInsertAt = 0;

            // look for existing contact name, and inser new one at correct sorting position
            for (; nInsertAt < m_vContacts.Count; nInsertAt++)
            {
                aPresentContact = (OnlineContact) m_vContacts[nInsertAt];
                nResult     = String.Compare(aContact.ContactName, aPresentContact.ContactName, true);
                if (nResult == 0)
                {
                    return false;
                }
                else if (nResult < 0)
                {
                    break;
                }
            }

            m_vContacts.Insert(nInsertAt, aContact);
            _OnChanged();

            return true;
        }

        /// <summary>
        /// Children are removed first, recursively, so no contact is left whose parent is gone.
        /// Delete runs last, after the contact has left the list.
        /// </summary>
        public void Remove(OnlineContact aContact)
        {
            // remove dependant contacts first
            OnlineContact[] aChildContacts = aContact.ChildContacts;
            foreach (OnlineContact aChildContact in aChildContacts)
            {
                this.Remove(aChildContact);
            }

            // Remove the contact after the dependant contacts have been removed from the list
            m_vContacts.Remove(aContact);

            // And delete the persistent files
            aContact.Delete();
            _OnChanged();
        }

        public void FireChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dependent contacts can only be assigned once all contacts and accounts are loaded, so
        /// this order must stay.
        /// </summary>
        public void Refresh()
        {
            m_vContacts.Clear();

		    _LoadAllContacts();

		    RefreshDependentContacts();
            _OnChanged();
        }

        private void _OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        internal void RefreshDependentContacts()
        {
            // assign dependant contacts now
            Acct[] aAccts = this.Model.Accts.GetAccts(AcctTypes.All, true, true, OutboxOrderType.None);
            foreach (Acct aAcct in aAccts)
            {
                // DKB Visa credit card
                if (OnlineContactDkb.IsSuitableContactTypeForAcct(aAcct))
                {
                    OnlineContactDkb.AssignContact(this.Model, aAcct);
                }

                // PostBank account
                if (OnlineContactPostbank.IsSuitableContactTypeForAcct(aAcct))
                {
                    OnlineContactPostbank.AssignContact(this.Model, aAcct);
                }
            }
        }

        /// <summary>
        /// The contacts shown in the contact list: those that depend on no other contact.
        /// </summary>
        public OnlineContact[] GetVisibleContacts()
        {
            List<OnlineContact> vContacts = new List<OnlineContact>();
            foreach (OnlineContact aContact in m_vContacts)
            {
                if (aContact.ParentContact == null)
                {
                    vContacts.Add(aContact);
                }
            }
            return vContacts.ToArray();
        }

        /// <summary>
        /// The contacts of a status; ActiveInit gives those that are set up (not New).
        /// </summary>
        public OnlineContact[] GetContacts(OnlineContactStatus nStatus)
        {
            List<OnlineContact> vContacts = new List<OnlineContact>();
            foreach (OnlineContact aContact in m_vContacts)
            {
                OnlineContactStatus nContactStatus = aContact.Status;
                if (nStatus == OnlineContactStatus.ActiveInit ? nContactStatus != OnlineContactStatus.New : nContactStatus == nStatus)
                {
                    vContacts.Add(aContact);
                }
            }
            return vContacts.ToArray();
        }

        public string[] GetAllContactNames()
        {
            List<string>    vNames;

            vNames = new List<string>();

            foreach (OnlineContact aContact in m_vContacts)
            {
                vNames.Add(aContact.ContactName);
            }

            return vNames.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return m_vContacts.GetEnumerator();
        }

        internal OnlineContact[] GetContactsByParentContact(OnlineContact aParentContact)
        {
            ArrayList   vChildren = new ArrayList();

            foreach (OnlineContact aContact in m_vContacts)
            {
                if (aContact.ParentContact == aParentContact)
                {
                    vChildren.Add(aContact);
                }
            }

            return (OnlineContact[]) vChildren.ToArray(typeof(OnlineContact));
        }

        /// <summary>
        /// Appends " (2)", " (3)" and so on until the name is free. The result stays within 30
        /// characters by cutting the base name. For example, a 28-character base plus " (2)"
        /// becomes the first 26 characters plus " (2)".
        /// </summary>
        internal string GetUniqueContactName(string sBaseName)
        {
            string      sContactName;
            string      sCounter;
            int         nSerial;

            // name must not be empty
            if (String.IsNullOrEmpty(sBaseName))
            {
                sBaseName = Txt.Get("OnlineContacts_DefaultContactName");
            }

            // try with just the plain base name
            sContactName = sBaseName;

            // look for existing contact with same name - if found, use a different one
            nSerial = 2;
            while (FindContact(sContactName) != null)
            {
                sCounter = " (" + nSerial.ToString() + ")";
                if (sBaseName.Length + sCounter.Length > 30)
                {
                    sContactName = sBaseName.Substring(0,30-sCounter.Length) + sCounter;
                }
                else
                {
                    sContactName = sBaseName + sCounter;
                }
                nSerial++;
            }

            return sContactName;
        }

        /// <summary>
        /// Contacts with an empty media ID are skipped, so they never make this false.
        /// </summary>
        public bool HaveAllKeyFiles()
        {
            string  sSecurityMediaID;

            foreach (OnlineContact aContact in m_vContacts)
            {
                if (aContact.SecurityMediaType == OnlineContactSecurityMediaType.KeyFile)
                {
                    sSecurityMediaID = aContact.SecurityMediaID;
                    if (sSecurityMediaID != null && sSecurityMediaID != "")
                    {
                        if (FindKeyFile(sSecurityMediaID) == null)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Locate the security file for [sSecurityMediaID].
        ///
        /// On mobile, the sSecurityMediaID would have a path like:
        /// "/sdcard/Download/filename.dat"
        /// but it could also be manually typed and if it has no drive and path,
        /// we will search for it in a place in the app directory.
        /// </summary>
        public static string FindKeyFile(string sSecurityMediaID)
        {
            // If path is absolute, check there
            if (_FileExists(sSecurityMediaID))
            {
                return sSecurityMediaID;
            }

            // Look for file name in current directory
            string sFileName = _GetFileNamePart(sSecurityMediaID);
            // Fallback: the bare file name inside the app's documents folder.
            string sPath     = System.IO.Path.Combine(App.Singleton.MyDocumentsPath, sFileName);
            if (_FileExists(sPath))
            {
                return sPath;
            }

            return null;
        }

        /// <summary>
        /// Return the file name part of a path, if there is one.
        /// </summary>
        private static string _GetFileNamePart(string sPath)
        {
            int     nIndex;

            // A separator at index 0, as in "/x.dat", is not > 0, so the whole string is returned.
            nIndex = sPath.LastIndexOfAny(new char[] {':', '/', '\\'});
            if (nIndex > 0)
            {
                return sPath.Substring(nIndex + 1);
            }
            else
            {
                return sPath;
            }
        }

        /// <summary>
        /// Returns true if the file exists and is accessible.
        /// Traps all exceptions and returns false if the file is
        /// not accessible.
        /// </summary>
        private static bool _FileExists(string sFilePath)
        {
            try
            {
                string  sDirPath;

                // Checking the directory first avoids probing files inside folders that do not
                // exist. Any exception, such as one from an invalid path, is reported as false.
                sDirPath = System.IO.Path.GetDirectoryName(sFilePath);
                if (sDirPath != null && sDirPath != "")
                {
                    if (!System.IO.Directory.Exists(sDirPath))
                    {
                        return false;
                    }
                }

                return System.IO.File.Exists(sFilePath);
            }
            catch
            {
                return false;
            }
        }

        private void _LoadAllContacts()
        {
		    m_aFactoryFinTS.LoadAllContacts();
		    m_aFactoryEBICS.LoadAllContacts();

            OnlineContactScreenScraping.AddAllContacts(m_aModel);
        }
    }
}
