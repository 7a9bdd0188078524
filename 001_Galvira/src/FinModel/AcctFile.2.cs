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
        StmtMT940, StmtISO8583, StmtPDF, User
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
        DownloadFailed
    }
}
