using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;
using Galvira.AppBase;
using Galvira.Swift;
using Galvira.FinTS;

namespace Galvira.FinModel {
/// <summary>
/// Folder of FinTS contacts kept as one file per contact under "Contacts"; the whole set is loaded
/// into memory when the folder is constructed.
/// </summary>
internal class OnlineContactFolderFinTS: IFinContactFolder, IEnumerable {

    // Members

    private const string CONTACTSFOLDERNAME= "Contacts";
    /// <summary>
    /// Attribute on each contact holding its file name, so Update and Remove can find the file
    /// again without searching.
    /// </summary>
    private const string CONTACTFILENAMEATTRIBUTE= "_File";
    private Model                         m_aModel;
    private List<FinContact>              m_vContactList;

    // --------

    // Construction

    public OnlineContactFolderFinTS (Model aModel)
        {
        m_aModel= aModel;
        // Files that fail to load are skipped and logged, so the list holds only contacts that
        // read back successfully.
        m_vContactList= _LoadAllContacts();
        }

    // --------

    // IFinFolder methods

    public void Add (FinContact aContact)
        {
        if (aContact == null)
            throw new ArgumentNullException();
        // A contact may belong to only one folder and may appear only once in this one.
        if (aContact.ContactFolder != null  ||  m_vContactList.Contains (aContact))
            throw new InvalidOperationException();
        // The file name is the contact GUID, so each contact gets its own file and a repeated Add
        // cannot overwrite another contact's file.
        string sFileName= aContact.ContactGuid.ToString();
        aContact[CONTACTFILENAMEATTRIBUTE]= sFileName;
        aContact.ContactFolder= this;
        m_vContactList.Add (aContact);
        // The in-memory list is updated before saving and the result of _Save is ignored, so a
        // failed write leaves the contact in memory but not on disk.
        _Save (aContact, sFileName);
        return;
        }

    public void Update (FinContact aContact)
        {
        if (aContact == null)
            throw new ArgumentNullException();
        // Only contacts that this folder owns may be saved through it.
        if (aContact.ContactFolder != this  ||  !m_vContactList.Contains (aContact))
            throw new InvalidOperationException();
        _Save (aContact, aContact[CONTACTFILENAMEATTRIBUTE]);
        return;
        }

    public void Remove (FinContact aContact)
        {
        if (aContact == null)
            throw new ArgumentNullException();
        if (aContact.ContactFolder != this  ||  !m_vContactList.Contains (aContact))
            throw new InvalidOperationException();
        m_vContactList.Remove (aContact);
        // The file name must be read before the attribute is cleared below.
        string sFileName= aContact[CONTACTFILENAMEATTRIBUTE];
        aContact.ContactFolder= null;
        aContact[CONTACTFILENAMEATTRIBUTE]= null;
        // Deletion comes last; a failed delete is swallowed, so the file can survive and reappear
        // at the next start.
        _Delete (sFileName);
        return;
        }

    public IEnumerator GetEnumerator()
        {
        // Enumerates the live list; calling Add or Remove during enumeration makes the enumerator
        // throw.
        return (IEnumerator)m_vContactList.GetEnumerator();
        }

    // --------

    // Private methods

    private List<FinContact> _LoadAllContacts()
        // Load all contacts from persistent store to in-memory collection.
        // We are using one file per contact. Therefore all contacts have
        // to be loaded at program start.
        {
        // Get list of contact files
        string[] vsFiles= m_aModel.GetFiles (CONTACTSFOLDERNAME);
        // iCount also sizes the list up front; entries that fail to load make the final count
        // smaller.
        int iCount= vsFiles.Length;

        // Load each contact file and add to list
        List<FinContact> vList= new List<FinContact> (iCount);
        for (int i= 0; i < iCount; i++)
            {
            string sFileName= vsFiles[i];

            // A null return means the file failed to read; it is skipped, not deleted.
            FinContact aContact= _Load (sFileName);
            if (aContact != null)
                vList.Add (aContact);
            }
        return vList;
        }

    private void _Delete (string sFileName)
        // Delete a contact.
        // Silently ignore any exceptions.
        {
        try  {
            m_aModel.DeleteFile (CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + sFileName);
            }
        catch
            {
            }
        return;
        }

    private FinContact _Load (string sFileName)
        // Load a contact.
        // Return null on any error.
        // Write any error messages to the log.
        {
        Stream oStream= null;
        FinContact aContact= new FinContact();
        try  {
            // Open input stream
            oStream= m_aModel.OpenFile (CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + sFileName);

            // Read the contact
            aContact.Read (oStream);
            // Set only after Read succeeds, so a partly read contact is never linked to this
            // folder.
            aContact[CONTACTFILENAMEATTRIBUTE]= sFileName;
            aContact.ContactFolder= this;
            }
        catch (Exception ex)
            {
            App.Singleton.Logging.Exception (ex, "OnlineContactFolderFinTS._Load");
            aContact= null;
            }
        finally  {
            if (oStream != null)
                {
                oStream.Close();
                oStream= null;
                }
            }
        return aContact;
        }

    private bool _Save (FinContact aFinContact, string sFileName)
        // Save contact.
        // Return false on any error.
        // Write any error messages to the log.
        {
        Stream oStream= null;
        try  {
            // Open output stream
            oStream= m_aModel.CreateFile (CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + sFileName, true);

            // Write the contact
            aFinContact.Write (oStream);
            // Flush before Close so that write errors are caught by the catch block and reported
            // as false.
            oStream.Flush();

            return true;
            }
        catch (Exception ex)
            {
            App.Singleton.Logging.Exception (ex, "OnlineContactFolderFinTS._Save");
            return false;
            }
        finally  {
            if (oStream != null)
                {
                oStream.Close();
                oStream= null;
                }
            }
        }

    } // class
} // namespace
