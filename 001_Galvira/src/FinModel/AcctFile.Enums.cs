using System.Xml.Serialization;
using Galvira.Util;

namespace Galvira.FinModel
{
    //////////////////////////////////////////////////////////////////////////
    // FinModel.AcctFileType

    public enum AcctFileType {
        Unknown = 0,
        /// <summary>
        /// Unknown is zero, so an unset type reads as Unknown.
        /// </summary>
        StmtMT940, StmtISO8583, StmtPDF, User,
        Upload = User               // the file form's name of a file the person added
    }


    //////////////////////////////////////////////////////////////////////////
    // FinModel.AcctFileStatus

    public enum AcctFileStatus
    {
        /// <summary>
        /// Zero, so an unset status means the file is stored.
        /// </summary>
        Contained = 0,
        Downloadable,
        DownloadRequested,
        DownloadFailed,
        /// <summary>
        /// States of the file form that this model sets for no file: new before it is stored,
        /// and data dropped.
        /// </summary>
        New,
        Discarded,
        // The file form's names of the states above.
        Ready = Contained, Download = Downloadable, Pending = DownloadRequested, Error = DownloadFailed,
        // The main screen's name of a file that is in the wallet.
        Transferred = Contained
    }
}
