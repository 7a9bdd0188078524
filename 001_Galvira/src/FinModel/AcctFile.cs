using System;
using System.IO;
using System.Text;

using Galvira.Util;

namespace Galvira.FinModel
{
    /// <summary>
    /// A "file" associated with an account.  This can be an automatically downloaded
    /// bank statement, a user-selected file (such as a mail attachment), etc.
    /// </summary>
    public class AcctFile : ModelObject, IReadableObject
    {
        public AcctFile(Acct aAcct) : base(aAcct.Model)
        {
            this.m_aAcct = aAcct;
        }

        internal AcctFile(Model aModel, Acct aAcct, PersistBinData aBinData)
            : base(aModel, aBinData)
        {
            this.m_aAcct = aAcct;
            // Field order must match WriteBin exactly: type, date, title, additional info, read
            // flag, name, status as one byte, statement number, statement year, document ID. If
            // one side changes without the other, every later field and every later record in the
            // stream is misread.
            this.m_nFileType = (AcctFileType)aBinData.ReadInt32();
            this.m_tFileDate = aBinData.ReadDateTime();
            this.m_sFileTitle = aBinData.ReadString();
            this.m_sFileAdditionalInfo = aBinData.ReadString();
            this.m_fReadStatus = aBinData.ReadBool();
            this.m_sFileName = aBinData.ReadString();

            this.m_nStatus = (AcctFileStatus)aBinData.ReadByte();
            this.m_nStmtNumber = aBinData.ReadInt32();
            this.m_nStmtYear = aBinData.ReadInt32();
            this.m_sDocumentID = aBinData.ReadString();
        }

        internal override void WriteBin(PersistBinData aBinData)
        {
            // The base fields go first because the base(aModel, aBinData) constructor reads them
            // before this class reads its own fields.
            base.WriteBin(aBinData);
            aBinData.WriteInt32((int)this.m_nFileType);
            aBinData.WriteDateTime(this.m_tFileDate);
            aBinData.WriteString(this.m_sFileTitle);
            aBinData.WriteString(this.m_sFileAdditionalInfo);
            aBinData.WriteBool(this.m_fReadStatus);
            aBinData.WriteString(this.m_sFileName);
            // Status is stored as a single byte, so AcctFileStatus values must stay within 0..255
            // or they come back changed after a save and load.
            aBinData.WriteByte((byte)this.m_nStatus);
            aBinData.WriteInt32(this.m_nStmtNumber);
            aBinData.WriteInt32(this.m_nStmtYear);
            aBinData.WriteString(this.m_sDocumentID);
        }

        /// <summary>
        /// Account associated with the file.
        /// </summary>
        public Acct Acct
        {
            get
            {
                return this.m_aAcct;
            }
            set
            {
                this.m_aAcct = value;
            }
        }

        /// <summary>
        /// AcctFiles collection containing the file.
        /// </summary>
        public AcctFiles Files
        {
            get
            {
                return (AcctFiles)this.Parent;
            }
        }

        /// <summary>
        /// Download status of this file.
        /// </summary>
        public AcctFileStatus Status
        {
            get
            {
                return this.m_nStatus;
            }
            set
            {
                if (value != this.m_nStatus)
                {
                    this.m_nStatus = value;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Display text for download status.
        /// </summary>
        public string StatusText
        {
            get
            {
                string sText = null;
                // Statuses not listed give null.
                switch (this.m_nStatus)
                {
                    case AcctFileStatus.Contained:
                        sText = Txt.Get("AcctFile_Status_Contained");
                        break;
                    case AcctFileStatus.Downloadable:
                        sText = Txt.Get("AcctFile_Status_Downloadable");
                        break;
                    case AcctFileStatus.DownloadRequested:
                        sText = Txt.Get("AcctFile_Status_DownloadRequested");
                        break;
                    case AcctFileStatus.DownloadFailed:
                        sText = Txt.Get("AcctFile_Status_DownloadFailed");
                        break;
                }
                return (sText);
            }
        }

        /// <summary>
        /// Request that a "downloadable" file be download from server.
        /// </summary>
        public void DownloadRequest()
        {
            this.m_nStatus = AcctFileStatus.DownloadRequested;
            this.SetDirty(false);
        }

        public void RequestDownload()
        {
            DownloadRequest();
        }

        /// <summary>
        /// A file the bank offers, or whose download failed, can be requested.
        /// </summary>
        public bool CanRequestDownload
        {
            get { return this.m_nStatus == AcctFileStatus.Downloadable || this.m_nStatus == AcctFileStatus.DownloadFailed; }
        }

        /// <summary>
        /// True for a file of the bank whose data was downloaded; it can be fetched again.
        /// </summary>
        public bool CanDiscardDownload
        {
            get { return this.m_nStatus == AcctFileStatus.Contained && this.m_nFileType != AcctFileType.User; }
        }

        /// <summary>
        /// Drops the downloaded data; the file stays listed as downloadable.
        /// </summary>
        public void DiscardDownload()
        {
            if (!this.CanDiscardDownload)
                return;
            // The stored data is deleted first. The AcctFile stays in the collection and becomes
            // Downloadable again, so it can be requested anew.
            this.Files.DiscardData(this);
            this.m_nStatus = AcctFileStatus.Downloadable;
            this.SetDirty(false);
        }

        /// <summary>
        /// Called when file has completed downloading.
        /// </summary>
        public void DownloadCompleted()
        {
            // Only the failure paths change the status here; a successful save leaves m_nStatus as
            // it was.
            if (this.HavePrimeData)
            {
                AcctFiles aFiles = (AcctFiles)this.Parent;
                if (!aFiles.SavePrimeData(this))
                {
                    this.m_nStatus = AcctFileStatus.DownloadFailed;
                }
            }
            else
            {
                this.m_nStatus = AcctFileStatus.DownloadFailed;
            }
            this.SetDirty(false);
        }

        /// <summary>
        /// Type of file.
        /// </summary>
        public AcctFileType FileType
        {
            get
            {
                return this.m_nFileType;
            }
            set
            {
                if (value != this.m_nFileType)
                {
                    this.m_nFileType = value;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Display text for file type.
        /// </summary>
        public string FileTypeText
        {
            get
            {
                string sText = null;
                switch (this.m_nFileType)
                {
                    case AcctFileType.Unknown:
                        sText = Txt.Get("AcctFile_Type_Unknown");
                        break;
                    case AcctFileType.StmtMT940:
                        sText = Txt.Get("AcctFile_Type_StmtMT940");
                        break;
                    case AcctFileType.StmtISO8583:
                        sText = Txt.Get("AcctFile_Type_StmtISO8583");
                        break;
                    case AcctFileType.StmtPDF:
                        sText = Txt.Get("AcctFile_Type_StmtPDF");
                        break;
                    case AcctFileType.User:
                        sText = Txt.Get("AcctFile_Type_User");
                        break;
                }
                return (sText);
            }
        }

        /// <summary>
        /// Date associated with this file.
        /// </summary>
        public DateTime FileDate
        {
            get
            {
                // A date left at MinValue falls back to the date Model.ConvertOIDToDateTime
                // derives from the OID. Sorting and display use that value.
                if (this.m_tFileDate > DateTime.MinValue)
                {
                    return (this.m_tFileDate);
                }
                else
                {
                    return (Model.ConvertOIDToDateTime(this.OID));
                }
            }
            set
            {
                if (value != this.m_tFileDate)
                {
                    this.m_tFileDate = value;
                    // This is the only setter here that passes true to SetDirty. The date also
                    // drives CompareTo and AcctFileDateComparer, so changing it can reorder files.
                    this.SetDirty(true);
                }
            }
        }

        /// <summary>
        /// Title of the file.
        /// </summary>
        public string FileTitle
        {
            get
            {
                // A null title makes the getter return the localized default text and makes
                // HasFileTitle false.
                if (this.m_sFileTitle == null)
                {
                    return (Txt.Get("AcctFile_DefaultFileTitle"));
                }
                else
                {
                    return (this.m_sFileTitle);
                }
            }
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != this.m_sFileTitle)
                {
                    this.m_sFileTitle = value;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// File additional info (statement number, sender's reference ID, 
        /// what customer gave, etc.).
        /// </summary>
        public string FileAdditionalInfo
        {
            get
            {
                return (this.m_sFileAdditionalInfo);
            }
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != this.m_sFileAdditionalInfo)
                {
                    this.m_sFileAdditionalInfo = sTrimmedValue;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// True if file has been read by user.
        /// </summary>
        public bool ReadStatus
        {
            get
            {
                return (this.m_fReadStatus);
            }
            set
            {
                if (value != this.m_fReadStatus)
                {
                    this.m_fReadStatus = value;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// True if this item is somehow "important" and to be emphasized in the UI.
        /// </summary>
        public override bool IsEmphasized
        {
            get
            {
                // Unread files are emphasized; setting ReadStatus clears the emphasis.
                return (!this.m_fReadStatus);
            }
        }

        /// <summary>
        /// File name used when exporting.
        /// </summary>
        /// <summary>
        /// The title and file name were given (else the defaults apply).
        /// </summary>
        public bool HasFileTitle            { get { return this.m_sFileTitle != null; } }
        public string DefaultFileTitle      { get { return Txt.Get("AcctFile_DefaultFileTitle"); } }
        public bool HasFileName             { get { return this.m_sFileName != null; } }
        public string DefaultFileName       { get { return this._MakeFileName(this.FileTitle + "." + GetFileNameSuffix(this.m_nFileType)); } }

        /// <summary>
        /// A statement of the bank (MT940, ISO 8583 or PDF).
        /// </summary>
        public bool IsStatement
        {
            get { return this.m_nFileType == AcctFileType.StmtMT940 || this.m_nFileType == AcctFileType.StmtISO8583 || this.m_nFileType == AcctFileType.StmtPDF; }
        }

        public string FileName
        {
            get
            {
                if (this.m_sFileName != null)
                {
                    return (this.m_sFileName);

                }
                else
                {
                    return (this._MakeFileName(
                        this.FileTitle + "." + GetFileNameSuffix(this.m_nFileType)));
                }
            }
            set
            {
                // The value passes through _MakeFileName. So once anything is assigned,
                // HasFileName is true, the name has no invalid characters, and it has an
                // extension. Input that is empty after trimming and filtering becomes the dummy
                // name.
                string sFileName = this._MakeFileName(value);
                if (sFileName != this.m_sFileName)
                {
                    this.m_sFileName = sFileName;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Statement number.
        /// </summary>
        public int StmtNumber
        {
            get
            {
                return (this.m_nStmtNumber);
            }
            set
            {
                if (value != this.m_nStmtNumber)
                {
                    this.m_nStmtNumber = value;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Statement year.
        /// </summary>
        public int StmtYear
        {
            get
            {
                return (this.m_nStmtYear);
            }
            set
            {
                if (value != this.m_nStmtYear)
                {
                    this.m_nStmtYear = value;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Bank's document ID for this file.
        /// </summary>
        public string DocumentID
        {
            get
            {
                return (this.m_sDocumentID);
            }
            set
            {
                string sTrimmedValue = Model.Trim(value);
                if (sTrimmedValue != this.m_sDocumentID)
                {
                    this.m_sDocumentID = sTrimmedValue;
                    this.SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Suggests a file name for exporting.
        /// </summary>
        /// <returns>
        /// Suggested file name.
        /// </returns>
        public string SuggestExportFileName()
        {
            // If user has specified a file name, always honor it.
            if (this.m_sFileName != null)
            {
                return (this.m_sFileName);
            }
            // Builds title, account number and the stored date as yyyy-MM-dd, separated by spaces,
            // plus the type suffix. It uses m_tFileDate, not FileDate, so an OID-derived date
            // never appears in the name. For example, title "Auszug", account "1234567", MT940 and
            // no stored date give "Auszug 1234567.txt".
            StringBuilder vSuggestName = new StringBuilder();
            vSuggestName.Append(this.FileTitle);
            Acct aAcct = this.Acct;
            if ((aAcct != null) && (aAcct.AcctNo != null))
            {
                vSuggestName.Append(' ');
                vSuggestName.Append(aAcct.AcctNo);
            }
            if (this.m_tFileDate > DateTime.MinValue)
            {
                vSuggestName.Append(' ');
                vSuggestName.Append(
                    this.m_tFileDate.ToString("yyyy-MM-dd"));
            }
            vSuggestName.Append('.');
            vSuggestName.Append(GetFileNameSuffix(this.m_nFileType));
            return (this._MakeFileName(vSuggestName.ToString()));
        }

        /// <summary>
        /// Prime this file with saved file data.
        /// </summary>
        /// <param name="vbData">
        /// Buffer with file data.
        /// </param>
        /// <param name="nOffset">
        /// Offset of file data in buffer.
        /// </param>
        /// <param name="nLength">
        /// Length of file data in buffer.
        /// </param>
        /// <param name="sToken">
        /// Token associated with the file data, or null.
        /// </param>
        internal void PrimeData(byte[] vbData, int nOffset, int nLength, string sToken)
        {
            // The caller's buffer is kept by reference, not copied. It must stay unchanged until
            // PrimeFlush writes it. Offset and length are not checked here; Stream.Write rejects a
            // bad range at flush time.
            this.m_vbPrimeData = vbData;
            this.m_nPrimeOffset = nOffset;
            this.m_nPrimeLength = nLength;
            this.m_sPrimeToken = sToken;
        }

        /// <summary>
        /// Flush primed data to output stream.
        /// </summary>
        /// <param name="aOutputStream">
        /// Stream where primed data should be written.
        /// </param>
        internal void PrimeFlush(System.IO.Stream aOutputStream)
        {
            // With a null stream the data is dropped without being written. Either way the buffer
            // is released, but m_sPrimeToken is kept.
            if ((aOutputStream != null) && (this.m_vbPrimeData != null))
            {
                aOutputStream.Write(this.m_vbPrimeData, this.m_nPrimeOffset, this.m_nPrimeLength);
            }
            this.m_vbPrimeData = null;
            this.m_nPrimeOffset = 0;
            this.m_nPrimeLength = 0;
        }

        /// <summary>
        /// True if file has primed data.
        /// </summary>
        internal bool HavePrimeData
        {
            get
            {
                return (this.m_vbPrimeData != null);
            }
        }

        /// <summary>
        /// Token associated with primed data.
        /// </summary>
        internal string PrimeToken
        {
            get
            {
                return (this.m_sPrimeToken);
            }
            set
            {
                this.m_sPrimeToken = value;
            }
        }

        /// <summary>
        /// Called when a newly-downloaded file is found to have a duplicate.
        /// </summary>
        /// <param name="aOtherFile">
        /// Other file to be compared with this file.
        /// </param>
        /// <param name="fCompareBits">
        /// If true, contents of files are compared; otherwise only meta data
        /// is compared.
        /// </param>
        /// <returns>
        /// True if files are duplicates.
        /// </returns>
        internal bool IsDuplicate(AcctFile aOtherFile, bool fCompareBits)
        {
            // Strings are compared with ==, which is ordinal and case-sensitive. A null title or
            // info matches only another null.
            if ((this.m_nFileType != aOtherFile.m_nFileType) ||
                (this.m_tFileDate != aOtherFile.m_tFileDate) ||
                (this.m_sFileTitle != aOtherFile.m_sFileTitle) ||
                (this.m_sFileAdditionalInfo != aOtherFile.m_sFileAdditionalInfo))
            {
                // Metadata mismatch.
                return (false);
            }

            // A statement number of 0 counts as unknown. Number and year are compared only when
            // both files have a non-zero number. For example, numbers 0 and 7 do not prevent a
            // match, but 7 and 8 do.
            if ((this.m_nStmtNumber != 0) && (aOtherFile.m_nStmtNumber != 0))
            {
                if ((this.m_nStmtNumber != aOtherFile.m_nStmtNumber) ||
                    (this.m_nStmtYear != aOtherFile.m_nStmtYear))
                {
                    // Statement number/year mismatch.
                    return (false);
                }
            }

            // A null document ID on either side skips this check, in the same way as an unknown
            // statement number.
            if ((this.m_sDocumentID != null) && (aOtherFile.m_sDocumentID != null))
            {
                if (this.m_sDocumentID != aOtherFile.m_sDocumentID)
                {
                    // Document ID mismatch.
                    return (false);
                }
            }

            if (!fCompareBits)
            {
                // Test succeeds so far based on metadata.
                return (true);
            }

            // Prime data is used while it exists, i.e. for a download that has not been saved yet.
            // Otherwise the stored data is read back from disk through the parent collection.
            byte[] vData = this.m_vbPrimeData;
            int nOffset = this.m_nPrimeOffset;
            int nLength = this.m_nPrimeLength;
            if (vData == null)
            {
                AcctFiles aFiles = (AcctFiles)this.Parent;
                if (aFiles != null)
                {
                    vData = aFiles.GetFileData(this);
                    nOffset = 0;
                    nLength = vData.Length;
                }
            }

            byte[] vOtherData = aOtherFile.m_vbPrimeData;
            int nOtherOffset = aOtherFile.m_nPrimeOffset;
            int nOtherLength = aOtherFile.m_nPrimeLength;
            if (vOtherData == null)
            {
                AcctFiles aFiles = (AcctFiles)aOtherFile.Parent;
                if (aFiles != null)
                {
                    vOtherData = aFiles.GetFileData(aOtherFile);
                    nOtherOffset = 0;
                    nOtherLength = vOtherData.Length;
                }
            }

            // A side is missing only when it has neither prime data nor a parent collection.
            if ((vData == null) || (vOtherData == null))
            {
                // One or both files are unavailable to us.
                return (false);
            }

            if (nLength != nOtherLength)
            {
                // Lengths are different.
                return (false);
            }

            // Compare binary file data.
            while (nLength > 0)
            {
                if (vData[nOffset++] != vOtherData[nOtherOffset++])
                {
                    // Contents differ.
                    return (false);
                }
                nLength--;
            }

            // Files are identical in content.
            return (true);
        }

        public override string Caption
        {
            get
            {
                return (this.FileTitle);
            }
        }

        public override object GetTableValue(string sColumnTag)
        {
            object oValue = null;
            switch (sColumnTag)
            {
                case "Icon":
                    // The column "Icon" gets the AcctFileType value itself, leaving the mapping to
                    // an image to the table.
                    oValue = this.m_nFileType;
                    break;
                case "FileStatusText":
                    oValue = this.StatusText;
                    break;
                case "FileTypeText":
                    oValue = this.FileTypeText;
                    break;
                case "FileDateTime":
                    oValue = this.FileDate;
                    break;
                case "FileTitle":
                    oValue = this.FileTitle;
                    break;
                case "FileAdditionalInfo":
                    oValue = this.m_sFileAdditionalInfo;
                    break;
                case "StmtNumber":
                    oValue = this.m_nStmtNumber;
                    break;
                case "StmtYear":
                    oValue = this.m_nStmtYear;
                    break;
                case "DocumentID":
                    oValue = this.m_sDocumentID;
                    break;
                default:
                    oValue = base.GetTableValue(sColumnTag);
                    break;
            }
            return (oValue);
        }
        
        /// <summary>
        /// Orders by FileDate, including the OID fallback, then by OID. A non-AcctFile argument
        /// makes the cast throw.
        /// </summary>
        public override int CompareTo(object aObject)
        {
            AcctFile aOther = (AcctFile)aObject;
            int nRetVal = this.FileDate.CompareTo(aOther.FileDate);
            if (nRetVal == 0)
            {
                nRetVal = this.OID.CompareTo(aOther.OID);
            }
            return (nRetVal);
        }

        // File name suffix for a particular type of file.
        public static string GetFileNameSuffix(AcctFileType nFileType)
        {
            string sSuffix;
            switch (nFileType)
            {
                // The suffix is also part of the storage path built by _GetFilePath. Changing a
                // suffix, or changing a file's FileType after its data was saved, makes lookups
                // miss the stored data. Only MT940 and PDF have their own suffix; ISO 8583, User
                // and Unknown all map to "bin".
                case AcctFileType.StmtMT940:
                    sSuffix = "txt";
                    break;
                case AcctFileType.StmtPDF:
                    sSuffix = "pdf";
                    break;
                default:
                    sSuffix = "bin";
                    break;
            }
            return (sSuffix);
        }

        private string _MakeFileName(string sFileName)
        {
            StringBuilder vFileName = new StringBuilder(48);

            sFileName = Model.Trim(sFileName);
            if (sFileName != null)
            {
                // Characters from Path.GetInvalidFileNameChars are dropped, not replaced. For
                // example, "Stmt 3/24" becomes "Stmt 324", since '/' is invalid on every platform.
                char[] vInvalidChars = System.IO.Path.GetInvalidFileNameChars();
                for (int i = 0, nLen = sFileName.Length; i < nLen; i++)
                {
                    char c = sFileName[i];

                    if (Array.IndexOf(vInvalidChars, c) >= 0)
                    {
                        // Invalid file character.
                    }
                    else
                    {
                        vFileName.Append(c);
                    }
                }
            }

            if (vFileName.Length == 0)
            {
                // Guard case.
                vFileName.Append(Txt.Get("AcctFile_DummyFileName"));
            }

            // A suffix is appended only when Path.GetExtension finds none. Any existing dot part
            // counts, so "a.b" keeps "b" and gets no type suffix.
            if (String.IsNullOrEmpty(System.IO.Path.GetExtension(vFileName.ToString())))
            {
                vFileName.Append(".");
                vFileName.Append(GetFileNameSuffix(this.m_nFileType));
            }
            return (vFileName.ToString());
        }

        #region Fields

        private Acct m_aAcct;
        
        // Meta data.
        private AcctFileStatus m_nStatus;
        private AcctFileType m_nFileType;
        private DateTime m_tFileDate;
        private string m_sFileTitle;
        private string m_sFileAdditionalInfo;
        private bool m_fReadStatus;
        private string m_sFileName;
        private int m_nStmtNumber;
        private int m_nStmtYear;
        private string m_sDocumentID;

        // "Prime" data, for use by consumers that need an instance immediately
        // after construction.
        private byte[] m_vbPrimeData;
        private int m_nPrimeOffset;
        private int m_nPrimeLength;
        private string m_sPrimeToken; // if non-null, the token associated with the data

        #endregion
    }

    /// <summary>
    /// Collection type for AcctFile business objects.  
    /// Maintained by the Acct business class.
    /// </summary>
    public sealed class AcctFiles : ModelCollection
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aModel">
        /// The executive Model object.
        /// </param>
        /// <param name="aAcct">
        /// Account object that directly maintains this collection.
        /// </param>
        internal AcctFiles(Model aModel, Acct aAcct)
            : base(aModel, ModelClassID.AcctFile, PersistFormat.Bin)
        {
            this.m_aAcct = aAcct;
            // Both paths are relative and keyed by the account OID. For OID 12, file data goes
            // under "Acct12/AcctFilesDir/" and the record list is "Acct12/AcctFiles".
            this.m_sFilesPath = "Acct" + aAcct.OID.ToString() + System.IO.Path.DirectorySeparatorChar
                                + "AcctFilesDir" + System.IO.Path.DirectorySeparatorChar;
            string sFileName = "Acct" + aAcct.OID.ToString() + System.IO.Path.DirectorySeparatorChar 
                               + "AcctFiles";
            // Load runs OnReadBin for each stored record, and OnReadBin uses m_aAcct. So m_aAcct
            // must be assigned before this call.
            this.Load(sFileName);
        }

        protected override bool OnReadBin(PersistBinData aBinData)
        {
            AcctFile aFile = new AcctFile(this.Model, this.m_aAcct, aBinData);
            this.LoadObject(aFile);
            return (true);
        }

        protected override void OnChanged(EventArgs aArgs)
        {
            base.OnChanged(aArgs);
            this.m_aAcct.OnContentChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Account object into which the collection is loaded.
        /// </summary>
        public Acct Acct
        {
            get
            {
                return (this.m_aAcct);
            }
        }

        /// <summary>
        /// Adds new AcctFile object to this collection.
        /// </summary>
        /// <param name="aObject">
        /// AcctFile object to be added.
        /// </param>
        /// <returns>
        /// Logical position occupied by added object.  This position is 
        /// relevant only for the immediate state of the collection; subsequent
        /// collection operations may cause the object to change position.
        /// </returns>
        public override int Add(ModelObject aObject)
        {
            AcctFile aFile = (AcctFile)aObject;

            // The data is written before the object joins the collection. The SavePrimeData result
            // is not checked, so the file is added even if its data was not written.
            if (aFile.HavePrimeData)
            {
                this.SavePrimeData(aFile);
            }

            return (base.Add(aObject));
        }

        /// <summary>
        /// Removes AcctFile object from this collection.
        /// </summary>
        /// <param name="aObject">
        /// AcctFile object to be removed.
        /// </param>
        internal void DiscardData(AcctFile aFile)
        {
            // Deletes only the stored data; the AcctFile object stays in the collection.
            this.Model.DeleteFile(this._GetFilePath(aFile));
        }

        public override void Remove(ModelObject aObject)
        {
            AcctFile aFile = (AcctFile)aObject;

            // Delete any "bits" associated with this file.
            string sFilePath = this._GetFilePath(aFile);
            // The data file is deleted before the object leaves the collection, while the path can
            // still be built from it.
            this.Model.DeleteFile(sFilePath);

            base.Remove(aObject);
        }

        /// <summary>
        /// Provides an indexer property that can be used to retrieve 
        /// the AcctFile object at a particular logical position.
        /// </summary>
        public AcctFile this[int nIndex]
        {
            get
            {
                return (this.FileAt(nIndex));
            }
        }

        /// <summary>
        /// Gets the AcctFile object at the given position.
        /// </summary>
        /// <param name="nIndex">
        /// Logical position of the desired AcctFile object.
        /// </param>
        public AcctFile FileAt(int nIndex)
        {
            return ((AcctFile)this.ObjectAt(nIndex));
        }

        /// <summary>
        /// Ask this collection to import a particular downloaded file.  The file is
        /// imported only if a duplicate of the file cannot be found.
        /// </summary>
        /// <param name="aFile">
        /// File to be examined for import.
        /// </param>
        /// <param name="fCompareBits">
        /// If true, the actual file content is compared; otherwise the (possibly less
        /// reliable) metadata is compared.
        /// </param>
        public void ImportDownload(AcctFile aFile, bool fCompareBits)
        {
            // Linear scan that stops at the first duplicate. With fCompareBits set, each existing
            // file's data is read from disk in turn. aFile is the new download, so its prime data
            // is used for its side of the comparison.
            foreach (AcctFile aTestFile in this)
            {
                if (aFile.IsDuplicate(aTestFile, fCompareBits))
                {
                    // Don't bother adding a copy of this file.  Better luck next time.
                    return;
                }
            }
            this.Add(aFile);
        }

        /// <summary>
        /// Export file data to stream.
        /// </summary>
        /// <param name="aFile">
        /// AcctFile instance from which data is available.
        /// </param>
        /// <param name="aDestinationStream">
        /// Stream where file should be exported.
        /// </param>
        /// <param name="fPreview">
        /// If true, some file formats are translated as part of the export, 
        /// to make them more "viewable."
        /// </param>
        /// <returns>
        /// True if file exported successfully.
        /// </returns>
        public bool ExportFile(AcctFile aFile, System.IO.Stream aDestinationStream, bool fPreview)
        {
            string sFilePath = _GetFilePath(aFile);
            // When nothing exists at the OID-based path, a second name is tried: FileDate as
            // yyyyMMddHHmmss plus "mt940" for MT940 and "pdf" for every other type. FileDate may
            // be the OID-derived date here.
            if (!this.Model.ExistsFile(sFilePath))
            {
                // Maybe the file was saved at an old file path. 
                sFilePath = this.m_sFilesPath
                            + aFile.FileDate.ToString("yyyyMMddHHmmss") + ".";
                if (aFile.FileType == AcctFileType.StmtMT940)
                {
                    sFilePath = sFilePath + "mt940";
                }
                else
                {
                    sFilePath = sFilePath + "pdf";
                }
            }

            // A null source stream means failure. Once opened, the source is always closed in
            // finally.
            System.IO.Stream aSourceStream = this.Model.OpenFile(sFilePath);
            if (aSourceStream == null)
            {
                return (false);
            }
            bool fSuccess = false;
            try
            {
                // Only MT940 gets the text preview. Every other type is copied raw even when
                // fPreview is true.
                if (fPreview && (aFile.FileType == AcctFileType.StmtMT940))
                {
                    AcctFileSwiftPreview vConverter = new AcctFileSwiftPreview();
                    vConverter.Convert(aSourceStream, aDestinationStream);
                }
                else
                {
                    _Copy(aSourceStream, aDestinationStream);
                }
                fSuccess = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                aSourceStream.Close();
                aSourceStream = null;
            }
            return (fSuccess);
        }

        /// <summary>
        /// Import a file.
        /// </summary>
        /// <param name="aFile">
        /// File to be imported.
        /// </param>
        /// <param name="aSourceStream">
        /// Stream containing file data to be imported.
        /// </param>
        /// <returns>
        /// True if file import was successful.
        /// </returns>
        public bool ImportFile(AcctFile aFile, System.IO.Stream aSourceStream)
        {
            string sFilePath = this._GetFilePath(aFile);
            System.IO.Stream aDestinationStream = this.Model.CreateFile(sFilePath, true);
            if (aDestinationStream == null)
            {
                // Couldn't create the destination file.
                return (false);
            }

            bool fSuccess = false;
            try
            {
                _Copy(aSourceStream, aDestinationStream);
                // Closing inside the try makes an error on close count as failure. The finally
                // block closes the stream only when this line was not reached.
                aDestinationStream.Close();
                aDestinationStream = null;
                fSuccess = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (aDestinationStream != null)
                {
                    aDestinationStream.Close();
                    aDestinationStream = null;
                }
            }
            return (fSuccess);
        }

        /// <summary>
        /// ExportFile's result is ignored. If the export fails, this returns whatever was written,
        /// possibly an empty array, never null. MemoryStream.ToArray still works after Close.
        /// </summary>
        public byte[] GetFileData(AcctFile aFile)
        {
            System.IO.MemoryStream aStream = new System.IO.MemoryStream();
            this.ExportFile(aFile, aStream, false);
            aStream.Close();
            return (aStream.ToArray());
        }

        public void GetSummaryItems(AcctSummaryItems vItems)
        {
            // Adds at most one summary item, and only when something is unread. A count of 1 uses
            // the singular text.
            int nCount = this.UnreadCount;
            if (nCount == 0)
            {
                // Nothing to say.
                return;
            }

            string sCaption = 
                (nCount == 1) ? 
                Txt.Get("AcctFiles_UnreadCountOne") 
                : Txt.Format("AcctFiles_UnreadCount", nCount);

            AcctSummaryItem aItem = new AcctSummaryItem(this.m_aAcct);
            aItem.Flags = AcctSummaryFlags.Important;
            aItem.Label = sCaption;
            aItem.DateTime = DateTime.Today;
            vItems.Add(aItem);
        }

        public int UnreadCount
        {
            get
            {
                int nCount = 0;
                foreach (AcctFile aFile in this)
                {
                    if (!aFile.ReadStatus)
                    {
                        nCount++;
                    }
                }
                return (nCount);
            }
        }

        /// <summary>
        /// Find the most recent bank statement.
        /// </summary>
        public AcctFile FindMostRecentStmt()
        {
            // Returns the statement at the highest position. It is the newest only as far as the
            // collection's order follows the date.
            for (int nIndex = (this.Count - 1); nIndex >= 0; nIndex--)
            {
                AcctFile aFile = (AcctFile)this.ObjectAt(nIndex);
                if ((aFile.FileType == AcctFileType.StmtISO8583) ||
                    (aFile.FileType == AcctFileType.StmtMT940) ||
                    (aFile.FileType == AcctFileType.StmtPDF))
                {
                    return (aFile);
                }
            }
            return (null);
        }
        

        #region Internal Methods

        /// <summary>
        /// Save any "prime data" associated with a file.  Once saved, the
        /// prime data ceases to exist (to conserve memory).
        /// </summary>
        /// <param name="aFile">
        /// File for which prime data should be saved.
        /// </param>
        internal bool SavePrimeData(AcctFile aFile)
        {
            bool fSuccess = false;
            if (aFile.HavePrimeData)
            {
                // The path comes from OID and the current FileType, e.g. OID 345 of type StmtPDF
                // gives m_sFilesPath + "345.pdf". Both must be final before the data is written.
                string sFilePath = this._GetFilePath(aFile);
                // Always overwrite.
                try
                {
                    // If CreateFile returns null, PrimeFlush drops the data without writing it and
                    // the following Close throws. The catch turns that into a false result, and
                    // the prime data is gone either way.
                    using (Stream aOutput = this.Model.CreateFile(sFilePath, true))
                    {
                        aFile.PrimeFlush(aOutput);
                        aOutput.Close();
                    }
                    fSuccess = true;
                }
                catch
                {
                }
            }
            return (fSuccess);
        }

        #endregion

        #region Private Methods

        private string _GetFilePath(AcctFile aFile)
        {
            string sFilePath = this.m_sFilesPath
                               + aFile.OID.ToString()
                               + "." + AcctFile.GetFileNameSuffix(aFile.FileType);
            return (sFilePath);
        }

        // Copy from 'aSourceStream' to 'aDestinationStream'.  This routine assumes
        // that both streams are open and valid at the start of entry.
        private static void _Copy(System.IO.Stream aSourceStream, System.IO.Stream aDestinationStream)
        {
            byte[] vbData = new byte[100000];
            for (; ; )
            {
                int nActual = aSourceStream.Read(vbData, 0, vbData.Length);
                if (nActual <= 0)
                {
                    // End of input data.
                    break;
                }
                aDestinationStream.Write(vbData, 0, nActual);
            }
        }

        #endregion

        #region Fields

        // Back-pointer to containing account.
        private Acct m_aAcct;

        // Path to sub-directory in which account files are stored.
        private string m_sFilesPath;

        #endregion
    }

    /// <summary>
    /// Presents the user's interaction with "files" associated with accounts.
    /// User can view the files, download new ones, etc.
    /// </summary>
    public class AcctFilesView : AcctView<AcctFile>
    {
        public AcctFilesView(Model aModel, InvokeUI fnInvokeUI)
            : base(aModel, fnInvokeUI, ViewID.Files, 
                   OnlineSendReceiveFlags.Files,
                   Txt.Get("AcctFilesView_SendReceiveCaption"))
        {
            // Be notified when settings changes
            ViewSettings.Changed += new ViewSettingsChangedEventHandler(this.ViewSettings_Changed);
        }

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                ViewSettings.Changed -= new ViewSettingsChangedEventHandler(this.ViewSettings_Changed);
            }

            base.Dispose(fDisposing);
        }

        public AcctFile NewFile(string sFilePath)
        {
            // Only the first selected account receives the file. The result is null when nothing
            // is selected or when reading the file throws.
            Acct[] vAccts = this.SelectedAccts;
            if (vAccts.Length == 0)
            {
                return(null);
            }
            AcctFile aFile = new AcctFile(vAccts[0]);
            try
            {
                byte[] vData = System.IO.File.ReadAllBytes(sFilePath);
                aFile.ReadStatus = true;
                aFile.FileType = AcctFileType.User;
                aFile.FileDate = System.IO.File.GetLastWriteTime(sFilePath);
                // A chained assignment passes the raw file name to both properties. Only FileName
                // cleans it; the title keeps it as given.
                aFile.FileTitle = aFile.FileName = System.IO.Path.GetFileName(sFilePath);
                // The whole file is held in memory until the collection's Add writes it through
                // SavePrimeData.
                aFile.PrimeData(vData, 0, vData.Length, null);
            }
            catch
            {
                return (null);
            }
            return (aFile);
        }

        /// <summary>
        /// Badge displayed on tab panel.
        /// </summary>
        public override string BadgeText
        {
            get
            {
                int nUnread = this.UnreadCount;
                if (nUnread != 0)
                {
                    return (nUnread.ToString());
                }
                else
                {
                    return (null);
                }
            }
        }

        /// <summary>
        /// Default scrolling position of the table.
        /// </summary>
        public override TableScrollPosition DefaultScrollPosition
        {
            get
            {
                // In an ascending date or OID sort the newest files are at the end, so the table
                // scrolls to the bottom. A descending sort scrolls to the top.
                if ((this.SortColumn == "OID") || (this.SortColumn == "FileDateTime"))
                {
                    // Fine.
                    // Might be different from the user's saved selection, but this allows 
                    // chronological sorting at a glance.
                    if (this.SortOrder != TableSortOrder.Descending)
                    {
                        return (TableScrollPosition.Bottom);
                    }
                    else
                    {
                        return (TableScrollPosition.Top);
                    }
                }
                else if ((this.SortColumn == null) || 
                         (this.SortOrder == TableSortOrder.Unspecified))
                {
                    // Without an explicit sort, the same setting OnSortObjects uses decides the
                    // direction.
                    if (!ViewSettings.SortOrderDescending)
                    {
                        return (TableScrollPosition.Bottom);
                    }
                    else
                    {
                        return (TableScrollPosition.Top);
                    }
                }
                else
                {
                    return (TableScrollPosition.Top);
                }
            }
        }

        public int UnreadCount
        {
            get
            {
                int nUnread = 0;
                // Sums over all selected accounts and gives 0 when none is selected.
                foreach (Acct aAcct in this.SelectedAccts)
                {
                    AcctFiles aFiles = aAcct.Files;
                    nUnread += aFiles.UnreadCount;
                }
                return (nUnread);
            }
        }

        #region Overrides

        /// <summary>
        /// Derived classes implement this to provide the actual ModelCollection data.
        /// </summary>
        /// <param name="aAcct">
        /// Account for which ModelCollection is desired.
        /// </param>
        /// <returns>
        /// Desired account collection.
        /// </returns>
        protected override ModelCollection OnGetCollection(Acct aAcct)
        {
            return (aAcct.Files);
        }

        /// <summary>
        /// Determine if the given contact supports the business transaction
        /// associated with this view.
        /// </summary>
        /// <param name="aContact">
        /// Contact to be examined.
        /// </param>
        /// <param name="aAcct">
        /// Account against which transaction will run.
        /// </param>
        /// <returns>
        /// True if the contact supports files for the account.
        /// </returns>
        protected override bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
        {
            return (aContact.SupportsFiles(aAcct));
        }

        /// <summary>
        /// Provides status value and label belonging to the given collection.
        /// </summary>
        /// <param name="aAcct">
        /// Account providing the collection.
        /// </param>
        /// <param name="vObjects">
        /// ModelObject collection which was provided by the account.
        /// </param>
        /// <param name="sCurrency">
        /// Currency of requested status.  If null, the account's currency is assumed.
        /// </param>
        /// <param name="sStatusLabel">
        /// An extended display label describing the status value, or null if there isn't one.
        /// </param>
        /// <param name="nStatusValue">
        /// Status value associated with the collection, for the requested currency.
        /// If no status, this should be set to zero and sStatusLabel should be null.
        /// </param>
        protected override void OnGetStatus(Acct aAcct, System.Collections.Generic.ICollection<AcctFile> vObjects, 
            string sCurrency, out string sStatusLabel, out decimal nStatusValue)
        {
            sStatusLabel = null;
            nStatusValue = 0;
        }

        /// <summary>
        /// Called when data needs to be sorted for the view.
        /// </summary>
        /// <param name="vObjects">
        /// Object instances that are to be sorted.
        /// </param>
        protected override void OnSortObjects(System.Collections.Generic.List<AcctFile> vObjects)
        {
            // Ignores SortColumn and always sorts by date in the direction of the shared setting.
            // A change of that setting triggers Refresh in ViewSettings_Changed.
            bool fDescending = ViewSettings.SortOrderDescending;
            System.Collections.Generic.IComparer<AcctFile> aComparer = new AcctFileDateComparer(fDescending);
            vObjects.Sort(aComparer);
        }

        #endregion

        #region Handlers

        private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
        {
            if (e.Setting == "ViewAcctSortOrderDescending")
            {
                this.Refresh();
            }
        }

        #endregion
    }

    /// <summary>
    /// Converts an MT940 statement file into a readable text preview.
    /// </summary>
    internal class AcctFileSwiftPreview
    {
        #region Constructor

        public AcctFileSwiftPreview()
        {
        }

        #endregion

        #region Implementation

        public bool Convert(System.IO.Stream aSourceStream, System.IO.Stream aDestinationStream)
        {
            Galvira.Swift.SwiftReader aSwiftReader = new Galvira.Swift.SwiftReader(aSourceStream, SWIFTOPTIONS);
            m_aStmtReader = new Galvira.Swift.SwiftStatementReader(aSwiftReader, 940);
            // The writer is flushed, never closed, so aDestinationStream stays open for the
            // caller, which owns it.
            m_aWriter = new System.IO.StreamWriter(aDestinationStream, System.Text.Encoding.UTF8);

            m_aWriter.WriteLine("Dies ist nur eine intern erzeugte Textvorschau!");
            m_aWriter.WriteLine("Die verbindlichen Originaldaten des elektronischen");
            m_aWriter.WriteLine("Kontoauszugs erhalten Sie per Datenexport.");
            m_aWriter.WriteLine();
            _WriteHorizontalLine();

            // The loop ends only at EndOfStatement. A Grouping state draws a separator and skips
            // reading the field.
            while (true)
            {
                Galvira.Swift.SwiftStatementReaderState eState = m_aStmtReader.ReadField();

                if (eState == Galvira.Swift.SwiftStatementReaderState.EndOfStatement)
                {
                    break;
                }

                if (eState == Galvira.Swift.SwiftStatementReaderState.Grouping)
                {
                    _WriteHorizontalLine();
                    continue;
                }

                Galvira.Swift.SwiftField aField = m_aStmtReader.Field;
                string sContent = aField.Content;

                switch (eState)
                {
                    case Galvira.Swift.SwiftStatementReaderState.AcctID:
                        this._WriteAcctID(sContent);
                        break;

                    case Galvira.Swift.SwiftStatementReaderState.StmtNo:
                        this._WriteStmtNo(sContent);
                        break;

                    case Galvira.Swift.SwiftStatementReaderState.InitialBalance:
                        m_aWriter.WriteLine();
                        _WriteBalance(aField);
                        _WriteBalanceLine();
                        m_aWriter.WriteLine();
                        _WriteHeader();
                        m_aWriter.WriteLine();
                        break;

                    case Galvira.Swift.SwiftStatementReaderState.StatementLine:
                        _WriteEntry(m_aStmtReader.StatementLine);
                        break;


                    // The underline comes before the closing balance, the reverse of the order
                    // used for the initial balance.
                    case Galvira.Swift.SwiftStatementReaderState.ClosingBalance:
                        m_aWriter.WriteLine();
                        _WriteBalanceLine();
                        _WriteBalance(aField);
                        m_aWriter.WriteLine();
                        break;

                    default:
                        break;

                }

            }
            m_aWriter.Flush();

            return true;
        }

        private void _WriteHorizontalLine()
        {
            m_aWriter.WriteLine(new string('-', WIDTH));
        }

        private void _WriteAcctID(string sAcctID)
        {
            // Content is split at the first '/' into bank code and account number. For example,
            // "10020030/1234567" gives bank code "10020030" and account "1234567".
            int nIndex = sAcctID.IndexOf('/');
            if (nIndex >= 0 && nIndex < sAcctID.Length)
            {
                // Both bank code and account number.
                string sBankCode = sAcctID.Substring(0, nIndex);
                string sAcctNo = sAcctID.Substring(nIndex + 1);

                m_aWriter.WriteLine("Konto {0} BLZ {1}", Util.FormatAcctNo(sAcctNo), Util.FormatBankCode(sBankCode));
            }
            else
            {
                // Just account number.
                m_aWriter.WriteLine("Konto {0}", Util.FormatAcctNo(sAcctID));
            }

        }

        private void _WriteStmtNo(string sStmtNo)
        {
            // For example, "123/2" prints statement "123" and sheet "2", each right-aligned in 5
            // columns.
            int nIndex = sStmtNo.IndexOf('/');
            if (nIndex >= 0 && nIndex < sStmtNo.Length)
            {
                // With sheet number.
                string sSheetNo = sStmtNo.Substring(nIndex + 1);
                sStmtNo = sStmtNo.Substring(0, nIndex);

                m_aWriter.WriteLine("Kontoauszug {0,5} Blattnummer {1,5}", sStmtNo, sSheetNo);
            }
            else
            {
                // Without sheet number.
                m_aWriter.WriteLine("Kontoauszug {0,5}", sStmtNo);
            }
        }

        private void _WriteHeader()
        {
            // Column widths are 10 + 1 + 28 + 1 + 20 = 60, matching WIDTH.
            m_aWriter.WriteLine("{0,-" + DATEWIDTH + "} {1,-28} {2," + AMOUNTWIDTH + "}", "Datum", "Erläuterungen", "Betrag");
        }

        private void _WriteBalanceLine()
        {
            // Twenty dashes right-aligned in 60 columns sit under the amount column.
            m_aWriter.WriteLine("{0," + WIDTH + "}", new string('-', AMOUNTWIDTH));
        }

        private void _WriteBalance(Galvira.Swift.SwiftField aBalanceField)
        {
            Galvira.Swift.SwiftBalance aBalance = aBalanceField.ParseBalance();

            m_aWriter.WriteLine("Kontostand in {0} am {1}         {2}", aBalance.Currency, _FormatDate(aBalance.Date), _FormatValue(aBalance.DecValue));
        }

        private void _WriteEntry(Galvira.Swift.SwiftStatementLine aLine)
        {
            string sEntryText = aLine.EntryText;
            if (sEntryText == null)
            {
                AcctStmtEntryTranCode eTranCode = AcctStmtEntryHelper.GetTranCodeFromStmtLine(aLine);
                sEntryText = AcctStmtEntryHelper.GetTransactionText(eTranCode);
            }

            // Text longer than 28 characters is not cut, so it pushes the amount past column 60.
            m_aWriter.WriteLine("{0} {1,-28} {2}", _FormatDate(aLine.EntryDate), sEntryText, _FormatValue(aLine.DecValue));
            _WriteEntryLine(String.Format("Wertstellung: " + _FormatDate(aLine.ValueDate)));

            _WriteEntryLine(aLine.PayeePayerName1);
            _WriteEntryLine(aLine.PayeePayerName2);

            if (aLine.PayeePayerAcctNo != null && aLine.PayeePayerBankCode != null)
            {
                _WriteEntryLine(String.Format("KTO {0} BLZ {1}", Util.FormatAcctNo(aLine.PayeePayerAcctNo), aLine.PayeePayerBankCode));
            }
            string[] sPaymtPurpose = aLine.PaymtPurpose;
            if (sPaymtPurpose != null)
            {
                for (int nIndex = 0; nIndex < sPaymtPurpose.Length; nIndex++)
                {
                    _WriteEntryLine(sPaymtPurpose[nIndex]);
                }
            }
            if (aLine.PrimaNotaNo != null)
            {
                _WriteEntryLine(String.Format("Primanota: {0}", aLine.PrimaNotaNo));
            }

            _WriteEntryLine(aLine.OwnerRef);
            _WriteEntryLine(aLine.BankRef);
            _WriteEntryLine(aLine.SupplementaryDetails);
        }

        private void _WriteEntryLine(string sLine)
        {
            // Null or empty parts are skipped, so missing optional fields leave no blank lines.
            if (sLine != null && sLine != "")
            {
                m_aWriter.WriteLine(TAB + sLine);
            }
        }

        private static string _FormatDate(Galvira.Swift.SwiftDate tDate)
        {
            // Zero-padded day.month.year is always 10 characters, matching DATEWIDTH.
            return String.Format("{0:D2}.{1:D2}.{2:D4}", tDate.Day, tDate.Month, tDate.Year);
        }

        private static string _FormatValue(decimal nValue)
        {
            string sValue;
            if (nValue < 0)
            {
                // The sign goes after the amount. The result is left-padded to AMOUNTWIDTH, so a
                // formatted value longer than 20 characters makes the new string call throw.
                sValue = Model.FormatAmount(-nValue, 2) + "-";
            }
            else
            {
                sValue = Model.FormatAmount(nValue, 2) + "+";
            }
            return new string(' ', AMOUNTWIDTH - sValue.Length) + sValue;
        }

        #endregion


        #region Constants

        private const int WIDTH = 60;
        private const int DATEWIDTH = 10;
        private const int AMOUNTWIDTH = 20;
        private const string TAB = "           ";
        private const Galvira.Swift.SwiftOptions SWIFTOPTIONS = (Galvira.Swift.SwiftOptions)127;

        #endregion

        #region Fields

        // SWIFT reader.

        private Galvira.Swift.SwiftStatementReader m_aStmtReader;

        private System.IO.TextWriter m_aWriter;

        #endregion

    }

    /// <summary>
    /// Supports ordering account objects by account name.
    /// </summary>
    /// <summary>
    /// Orders accounts by their numbers (IBAN where there is no number).
    /// </summary>
    public class AcctNumberComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            Acct aAcctX = x as Acct, aAcctY = y as Acct;
            // Uses the account number, or the IBAN when the number is null. Nulls and non-Acct
            // objects compare as null, which String.Compare sorts before any string. The ordinal
            // comparison puts "10" before "9".
            string sX = (aAcctX == null) ? null : (aAcctX.AcctNo ?? aAcctX.IBAN);
            string sY = (aAcctY == null) ? null : (aAcctY.AcctNo ?? aAcctY.IBAN);
            return String.Compare(sX, sY, StringComparison.Ordinal);
        }
    }

    public class AcctNameComparer : System.Collections.IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return (0);
                }
                else
                {
                    return (-1);
                }
            }

            if (y == null)
            {
                return (1);
            }

            // Null sorts before non-null. Objects that are not Acct compare by ToString. The
            // comparison ignores case and follows the current culture.
            string sXName = (x is Acct) ? ((Acct)x).AcctName : x.ToString();
            string sYName = (y is Acct) ? ((Acct)y).AcctName : y.ToString();
            return (String.Compare(sXName, sYName, true));
        }

        #endregion
    }

}
