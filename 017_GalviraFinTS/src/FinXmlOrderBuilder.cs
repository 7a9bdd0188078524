/*
 * Turns XML order elements into FinXmlOrder objects by pairing each with a request transmogrifier
 * and, where one exists, a response transmogrifier from the repository. An order tag with no _Req
 * suffix is resolved to the highest request version for which the contact's bank parameter data
 * offers a parameter segment of that same version. That choice is cached per order tag under a
 * lock. The bank parameter data is also converted once into an XML document, beginning with its
 * HIBPA segment; BankParamDataXml and GetOrderParameter both build it lazily and share it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Galvira.FinTS.Online;

namespace Galvira.FinTS
{
  public class FinXmlOrderBuilder
  {
    FinTransmogrifierRepository m_aTransmogrifierRepository;

    /// <summary>
    /// Cache from order tag to the request transmogrifier chosen by _GetTransmogrifier; only hits
    /// are stored, so an unsupported tag is searched again on every call.
    /// </summary>
    Dictionary<string,FinTransmogrifier> m_aOrderTagMap = new Dictionary<string,FinTransmogrifier>();

    /// <summary>
    /// Null until BankParamDataXml or GetOrderParameter first needs it; after that it is reused and
    /// never rebuilt.
    /// </summary>
    XmlDocument m_xmlBankParamData = null;

    FinContact m_aContact;
    
    public FinXmlOrderBuilder( FinContact aContact, FinTransmogrifierRepository aTransmogrifierRepository )
    { 
      if( aContact == null || aTransmogrifierRepository == null )
      {
        throw new ArgumentNullException();
      }
      m_aContact = aContact;
      m_aTransmogrifierRepository = aTransmogrifierRepository;
    }

    /// <summary>
    /// A name ending in _Req is looked up directly in the repository, and any other name is
    /// resolved as an order tag against the bank parameters. Either way, a miss throws
    /// InvalidOperationException.
    /// </summary>
    public FinXmlOrder Build( XmlElement xmlOrder )
    {
      if( xmlOrder == null )
      {
        throw new ArgumentNullException();
      }

      string sTag = xmlOrder.Name;
      
      FinTransmogrifier aReqTransmogrifier = null;
      FinTransmogrifier aRespTransmogrifier = null;
      if( sTag.EndsWith( "_Req" ) )
      {
        aReqTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier( sTag ); 
        if( aReqTransmogrifier == null )
        {
          throw new InvalidOperationException();
        }
      }
      else
      {
        aReqTransmogrifier = _GetTransmogrifier( sTag );
        if( aReqTransmogrifier == null )
        {
          throw new InvalidOperationException();
        }        
      }

      // get corresponding response transmogrifier, if it exists too
      string sRespTag = aReqTransmogrifier.SegmentTag;
      // Drops the last four characters and appends _Resp, so Foo_Req becomes Foo_Resp; if no
      // response transmogrifier has that tag, the order is built with a null one.
      string sResponseTag = sRespTag.Substring(0, sRespTag.Length-4 ) + "_Resp";
      aRespTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier( sResponseTag ); 
           
      FinXmlOrder aOrder = new FinXmlOrder( xmlOrder,aReqTransmogrifier,aRespTransmogrifier );
      return aOrder;
    }

    /// <summary>
    /// The element name is always looked up directly here, never resolved as an order tag. A null
    /// response tag gives an order without a response transmogrifier, while an unknown tag throws.
    /// </summary>
    public FinXmlOrder Build( XmlElement xmlOrder, string sResponseTag )
    {
      if( xmlOrder == null )
      {
        throw new ArgumentNullException();
      }

      string sTag = xmlOrder.Name;
      
      FinTransmogrifier aReqTransmogrifier = null;
      FinTransmogrifier aRespTransmogrifier = null;
      aReqTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier( sTag ); 
      if( aReqTransmogrifier == null )
      {
        throw new InvalidOperationException();
      }

      // get corresponding response transmogrifier, if it exists too
      if( sResponseTag != null )
      {
        aRespTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier( sResponseTag ); 
        if( aRespTransmogrifier == null )
        {
          throw new InvalidOperationException();
        }
      } 
           
      return new FinXmlOrder( xmlOrder,aReqTransmogrifier,aRespTransmogrifier );
    }
    
    public XmlDocument BankParamDataXml
    {
      get
      {
        if( m_xmlBankParamData == null )
        {
          m_xmlBankParamData = _TransmogrifyBPD( m_aContact.BPD, m_aTransmogrifierRepository );
        }
        return m_xmlBankParamData;
      }
    }

    /// <summary>
    /// True only if _GetTransmogrifier finds a request version that the bank parameters back; a
    /// false result is not cached.
    /// </summary>
    public bool OrderSupported( string sOrderTag )
    {
      if( sOrderTag == null )
      {
        throw new ArgumentNullException();
      }

      FinTransmogrifier aReqTransmogrifier = _GetTransmogrifier( sOrderTag );
      return aReqTransmogrifier != null;
    }

    public bool TanSecuritySupported( string sOrderTag )
    {
      if( sOrderTag == null )
      {
        throw new ArgumentNullException();
      }

      FinTransmogrifier aReqTransmogrifier = _GetTransmogrifier( sOrderTag );
      if( aReqTransmogrifier == null )
      {
        throw new InvalidOperationException();
      }

      // A negative TanRequired value counts as no TAN support, so 0 still means supported.
      int nTanRequired = m_aContact.BPD.TanRequired( aReqTransmogrifier.SegmentType );

      return nTanRequired >= 0;
    }

    public bool TanRequired( string sOrderTag )
    {
      if( sOrderTag == null )
      {
        throw new ArgumentNullException();
      }

      FinTransmogrifier aReqTransmogrifier = _GetTransmogrifier( sOrderTag );
      if( aReqTransmogrifier == null )
      {
        throw new InvalidOperationException();
      }
      
      int nTanRequired = m_aContact.BPD.TanRequired( aReqTransmogrifier.SegmentType );

      // Only a positive value counts, so 0 is supported by TanSecuritySupported but not required
      // here.
      return nTanRequired > 0;
    }

    /// <summary>
    /// Scans the top-level bank parameter elements whose names start with the order tag plus an
    /// underscore and whose last child ends in _Param. It returns the text of the first such child
    /// that contains sParameterTag, or null if none matches.
    /// </summary>
    public string GetOrderParameter( string sOrderTag, string sParameterTag )
    {
      if( sOrderTag == null || sParameterTag == null )
      {
        throw new ArgumentNullException();
      }

      if( m_xmlBankParamData == null )
      {
        m_xmlBankParamData = _TransmogrifyBPD( m_aContact.BPD, m_aTransmogrifierRepository );
      }

      // The underscore keeps tag Abc from matching elements named Abcd_..., which share its start.
      string sBankOrderPrefix = sOrderTag + "_";
      
      foreach( XmlNode xmlOrder in m_xmlBankParamData.DocumentElement.ChildNodes )
      {
        if( xmlOrder.LocalName.StartsWith( sBankOrderPrefix ) )
        {
          XmlElement xmlParam = xmlOrder.LastChild as XmlElement;
          if( xmlParam != null && xmlParam.Name.EndsWith( "_Param" ) )
          {
            XmlElement xmlValue = xmlParam[sParameterTag];
            if( xmlValue != null )
            {
              return xmlValue.InnerText;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Fixed HIBPA layouts for versions 2 and 3; version 3 adds MinTimeout and MaxTimeout after
    /// MaxMsgSize.
    /// </summary>
    static FinTransmogrifier g_aHibpa2Transmogrifier = new FinTransmogrifier( @"<seg t=""GenericBankParam"" s=""HIBPA"" v=""2""><de t=""BpdVersion"" f=""num"" b=""3"" /><deg t=""BankID""><de t=""CountryCode"" f=""code"" a=""3"" b=""3"" /><de t=""BankCode"" m=""0"" f=""an"" b=""30"" /></deg><de t=""BankName"" f=""an"" b=""60"" /><de t=""MaxNoOrderTypes"" f=""num"" b=""3"" /><deg t=""SupportedLanguages""><de t=""SupportedLang"" f=""num"" b=""3"" n=""9"" /></deg><deg t=""SupportedVersions""><de t=""Version"" f=""num"" b=""3"" n=""9"" /></deg><de t=""MaxMsgSize"" m=""0"" f=""num"" b=""4"" /></seg>" );
    static FinTransmogrifier g_aHibpa3Transmogrifier = new FinTransmogrifier( @"<seg t=""GenericBankParam"" s=""HIBPA"" v=""3""><de t=""BpdVersion"" f=""num"" b=""3"" /><deg t=""BankID""><de t=""CountryCode"" f=""code"" a=""3"" b=""3"" /><de t=""BankCode"" m=""0"" f=""an"" b=""30"" /></deg><de t=""BankName"" f=""an"" b=""60"" /><de t=""MaxNoOrderTypes"" f=""num"" b=""3"" /><deg t=""SupportedLanguages""><de t=""SupportedLang"" f=""num"" b=""3"" n=""9"" /></deg><deg t=""SupportedVersions""><de t=""Version"" f=""num"" b=""3"" n=""9"" /></deg><de t=""MaxMsgSize"" m=""0"" f=""num"" b=""4"" /><de t=""MinTimeout"" m=""0"" f=""num"" b=""4"" /><de t=""MaxTimeout"" m=""0"" f=""num"" b=""4"" /></seg>" );

    /// <summary>
    /// HIBPA goes through the static layouts first and is skipped in the loop, so it is never
    /// transmogrified twice. An unsupported HIBPA version throws before any other segment is added.
    /// </summary>
    static XmlDocument _TransmogrifyBPD( FinBankParamData aBankData, FinTransmogrifierRepository aTransmogrifierRepository )
    {
      XmlDocument xmlBPD = new XmlDocument();
      XmlElement xmlGDBPD = xmlBPD.CreateElement( "BankParamData" );
      xmlBPD.AppendChild( xmlGDBPD );
      
      FinSegment aGBPD = aBankData.HIBPA;
      int nGBPDVersion = aGBPD.Version;
      switch( nGBPDVersion )
      {
        case 2:
          FinXmlOrderBuilder.g_aHibpa2Transmogrifier.Transmogrify( aGBPD, xmlGDBPD );
          break;
        
        case 3:
          FinXmlOrderBuilder.g_aHibpa3Transmogrifier.Transmogrify( aGBPD, xmlGDBPD );
          break;
        
        default:
          throw new NotSupportedException( "HIBPA version not supported!" );
      }

      // execute the appropriate transmogrifier for each segment in the BPD
      foreach( FinSegment aSegment in aBankData )
      {
        if( aSegment.Type != "HIBPA" )
        {
          // A segment whose type and version have no transmogrifier in the repository is left out
          // of the document.
          FinTransmogrifier aTrans = aTransmogrifierRepository.FindTransmogrifier( aSegment.Type,aSegment.Version );
          if( aTrans != null )
          {
            aTrans.Transmogrify( aSegment, xmlGDBPD );
            aTrans = null;
          }
        }
      }
      
      return xmlBPD;
    }
    
    /// <summary>
    /// Returns the cached entry if there is one. Otherwise it checks every repository
    /// transmogrifier whose tag starts with the order tag plus an underscore and ends in _Req. It
    /// keeps the highest SegmentVersion for which the bank parameters hold a parameter segment of
    /// exactly that version, and returns null if none qualifies.
    /// </summary>
    FinTransmogrifier _GetTransmogrifier( string sOrderTag )
    {
      FinTransmogrifier aReqTransmogrifier = null;
      
      // look in the transmogrifier cache to see if we've resolved this order tag before...
      lock( m_aOrderTagMap )
      {
        if( !m_aOrderTagMap.TryGetValue( sOrderTag,out aReqTransmogrifier ) )
        {
          // search all the transmogrifiers to find the right one
          string sBankOrderPrefix = sOrderTag + "_";
          foreach( FinTransmogrifier aTrans in m_aTransmogrifierRepository.Transmogrifiers )
          {
            if( aTrans.SegmentTag.StartsWith( sBankOrderPrefix ) && aTrans.SegmentTag.EndsWith( "_Req" ) )
            {
              // determine corresponding params segment type: e.g. HKDSE -> HIDSES
              string sType = aTrans.SegmentType;
              string sParamsType = sType.Substring(0,1) + "I" + sType.Substring(2,3) + "S";

              // now look for the params segment, to see whether the bank supports this version
              FinSegment aParamsSegment = m_aContact.BPD.FindParameterSegment( sParamsType, aTrans.SegmentVersion );
              // Only an exact version match counts, so a returned parameter segment of another
              // version does not qualify this transmogrifier.
              if( aParamsSegment != null && aParamsSegment.Version == aTrans.SegmentVersion )
              {
                if( aReqTransmogrifier == null || aTrans.SegmentVersion > aReqTransmogrifier.SegmentVersion )
                {
                  aReqTransmogrifier = aTrans;
                }
              }
            }
          }

          // remember transmogrifier for subsequent access
          if( aReqTransmogrifier != null )
          {
            // The lock is held over the search and this write, so concurrent callers never read
            // the map while it changes.
            m_aOrderTagMap[sOrderTag] = aReqTransmogrifier;
          }           
        }
      }

      return aReqTransmogrifier;
    }
  }
}
