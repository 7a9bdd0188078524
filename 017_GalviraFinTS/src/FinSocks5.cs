/*
 * Speaks the client side of SOCKS 5, as defined in RFC 1928 and RFC 1929, over streams the caller
 * supplies, and keeps no state between calls. The protocol expects NegotiateAuthenticationMethod
 * first, then Authenticate if the server chose username/password authentication, then Connect, all
 * on the same connection. Each public step has an overload that uses one stream for both
 * directions and one that takes separate write and read streams. An early end of stream and a
 * refusal from the server both surface as a FinCommServiceException with the ProxyError code.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;


namespace Galvira.FinTS
{
    /// <summary>
    /// Implements the SOCKS 5 protocol;
    /// </summary>
    /// <remarks>
    /// see IETF RFC 1928, 1929
    /// </remarks>
    internal class FinSocks5
    {
        #region [Private Constants]
        /// <summary>
        /// Protocol version byte sent first in the method negotiation and in every request.
        /// </summary>
        private const byte VERSION = 5;
        #endregion

		#region [Internal Methods]

        #region [NegotiateAuthenticationMethod]
        internal static byte NegotiateAuthenticationMethod(Stream aStream, byte[] vbAuthenticationMethods) 
        {
            return FinSocks5.NegotiateAuthenticationMethod(aStream, aStream, vbAuthenticationMethods);
        }
        /// <summary>
        /// Sends VER, the method count and the method bytes, then reads the server's two-byte
        /// answer of VER and the chosen method; the returned byte is the method the caller must
        /// continue with.
        /// </summary>
        internal static byte NegotiateAuthenticationMethod(Stream aWriteStream, Stream aReadStream, byte[] vbAuthenticationMethods) 
        {
            if(aWriteStream == null || aReadStream == null || vbAuthenticationMethods == null)
                throw new ArgumentNullException();
            if(!aWriteStream.CanWrite || !aReadStream.CanRead)
                throw new ArgumentException();
            // The count travels in a single byte, so 1 to 255 methods fit; an empty list is
            // rejected because the server must have something to choose from.
            if(vbAuthenticationMethods.Length == 0 || vbAuthenticationMethods.Length > 255)
                throw new ArgumentException();

            aWriteStream.WriteByte(FinSocks5.VERSION);
            aWriteStream.WriteByte((byte)vbAuthenticationMethods.Length);
            aWriteStream.Write(vbAuthenticationMethods, 0, vbAuthenticationMethods.Length);
            aWriteStream.Flush();

            byte bVersion = FinSocks5._ReadByte(aReadStream);
            byte bSelectedAuthMethod = FinSocks5._ReadByte(aReadStream);
            // A selected method of 0xff means the server accepted none of the offered methods, so
            // negotiation stops here with a proxy error.
            if(bSelectedAuthMethod == 0xff) // 0xff = NO ACCEPTABLE METHODS
                throw new FinCommServiceException(FinCommServiceExceptionCode.ProxyError, "Socks5: No acceptable authentication methods.");

            return bSelectedAuthMethod;
        }
        #endregion

        #region [Authenticate]
        internal static void Authenticate(Stream aStream, string sUserName, string sPassword)
        {
            FinSocks5.Authenticate(aStream, aStream, sUserName, sPassword);
        }
        /// <summary>
        /// Performs the username/password subnegotiation: version 1, a length byte and the name, a
        /// length byte and the password. The server answers with two bytes, and the second is 0 on
        /// success.
        /// </summary>
        internal static void Authenticate(Stream aWriteStream, Stream aReadStream, string sUserName, string sPassword)
        {
            if(aWriteStream == null || aReadStream == null || sUserName == null || sPassword == null)
                throw new ArgumentNullException();
            if(!aWriteStream.CanWrite || !aReadStream.CanRead)
                throw new ArgumentException();
            // Each length must fit in the single length byte, so 1 to 255 characters are allowed.
            if(sUserName.Length < 1 || sUserName.Length > 255 || sPassword.Length < 1 || sPassword.Length > 255)
                throw new ArgumentException();

            aWriteStream.WriteByte(1); // version
            aWriteStream.WriteByte((byte)sUserName.Length);
            foreach(char c in sUserName)
                aWriteStream.WriteByte(checked((byte)c));
            aWriteStream.WriteByte((byte)sPassword.Length);
            foreach(char c in sPassword)
                aWriteStream.WriteByte(checked((byte)c));
            aWriteStream.Flush();

            byte bVersion = FinSocks5._ReadByte(aReadStream); 
            byte bStatus = FinSocks5._ReadByte(aReadStream); 
            // Any nonzero status means the server rejected the credentials.
            if(bStatus != 0) //0X00 = SUCCESS
                throw new FinCommServiceException(FinCommServiceExceptionCode.ProxyError, "Socks5: Authentication failure!");
        }
        #endregion

        #region [Connect]
        internal static void Connect(Stream aStream, IPAddress aIPAddress, int nPort)
        {
            FinSocks5.Connect(aStream, aStream, aIPAddress, nPort);
        }
        /// <summary>
        /// Builds a CONNECT request for the given IP address and port and sends it. A null address
        /// or a port outside 0 to 65535 throws in the FinSocksRequest property setters before
        /// anything is written.
        /// </summary>
        internal static void Connect(Stream aWriteStream, Stream aReadStream, IPAddress aIPAddress, int nPort) 
        {
            FinSocksRequest aConnectRequest = new FinSocksRequest(CommandType.Connect, aIPAddress, nPort);
            aConnectRequest.Send(aWriteStream, aReadStream);
        }
        #endregion

        #endregion

        #region [Private Methods]

        #region [_ReadByte]
        private static byte _ReadByte(Stream aStream)
        {
            // Stream.ReadByte returns -1 at end of stream; that case becomes a proxy error so a
            // dropped connection is reported rather than yielding a bogus byte.
            int i = aStream.ReadByte();
            if(i == -1)
                throw new FinCommServiceException(FinCommServiceExceptionCode.ProxyError, "Socks5: Unexpected end of stream.");
            return (byte)i;
        }
        #endregion

        #region [_ReadAddress]
        /// <summary>
        /// Reads the bound address field of a reply. A domain name is prefixed by its length byte,
        /// while IPv4 and IPv6 addresses have fixed sizes of 4 and 16 bytes; any other type byte
        /// throws InvalidOperationException.
        /// </summary>
        private static byte[] _ReadAddress(Stream aStream, AddressType nAddressType) 
        {
            byte bAddressLength;
            if(nAddressType == AddressType.DOMAINNAME)
                bAddressLength = FinSocks5._ReadByte(aStream);
            else
                switch(nAddressType) 
                {
                    case AddressType.IPV4:
                        bAddressLength = 4;
                        break;
                    case AddressType.IPV6:
                        bAddressLength = 16;
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            byte[] vbAddress = new byte[bAddressLength];
            FinSocks5._ReadBuffer(aStream, vbAddress);
            return vbAddress;
        }
        #endregion

        #region [_ReadPort]
        private static int _ReadPort(Stream aStream) 
        {
            byte[] vbPort = new byte[2];
            FinSocks5._ReadBuffer(aStream, vbPort);
            // Ports travel big-endian: bytes 0x1F and 0x90 give 31 * 256 + 144 = 8080.
            int nPort = vbPort[0]*256 + vbPort[1];
            return nPort;
        }
        #endregion

        #region [_ReadBuffer]
        private static int _ReadBuffer(Stream aStream, byte[] vbBuffer) 
        {
            int nReadBytes = 0;
            // Stream.Read may return fewer bytes than asked for, so the loop keeps reading from
            // the offset reached until the buffer is full; a return of 0 ends it with a proxy
            // error.
            while(nReadBytes < vbBuffer.Length)
            {
                int nRead = aStream.Read(vbBuffer, nReadBytes, vbBuffer.Length - nReadBytes);
                if(nRead <= 0)
                    throw new FinCommServiceException(FinCommServiceExceptionCode.ProxyError, "Socks5: Unexpected end of stream.");
                nReadBytes += nRead;
            }
            return nReadBytes;
        }
        #endregion

        #region [_GetReplyErrorMessage]
        /// <summary>
        /// Returns null for reply 0; otherwise it returns the code plus details when they are
        /// known. For example, reply 5 gives "Socks5: Request failed with error code:5:Connection
        /// refused.", while codes above 8 get no details part.
        /// </summary>
        private static string _GetReplyErrorMessage(byte bReply) 
        {
            string sErrorMessage = null;
            if(bReply > 0) 
            {
                sErrorMessage = "Socks5: Request failed with error code:" + (int)bReply;
                string sErrorDetails = FinSocks5._GetReplyErrorDetails(bReply);
                if(sErrorDetails != null && sErrorDetails != String.Empty)
                    sErrorMessage += ":" + sErrorDetails;
            }
            return sErrorMessage;
        }
        #endregion

        #region [_GetReplyErrorDetails]
        private static string _GetReplyErrorDetails(byte bReply) 
        {
            // The messages follow the reply codes 1 to 8 defined for SOCKS 5; other values return
            // null.
            switch(bReply) 
            {
                case 1:
                    return "General SOCKS server failure.";
                case 2:
                    return "Connection not allowed by ruleset.";
                case 3:
                    return "Network unreachable.";
                case 4:
                    return "Host unreachable.";
                case 5:
                    return "Connection refused.";
                case 6:
                    return "TTL expired.";
                case 7:
                    return "Command not supported.";
                case 8:
                    return "Address type not supported.";
            }
            return null;
        }
        #endregion

        #endregion

        #region [Private Helper Classes]
        /// <summary>
        /// The values are the protocol's ATYP bytes; requests only ever send IPv4 or IPv6, but a
        /// reply may carry any of the three.
        /// </summary>
        private enum AddressType : byte 
        {
            IPV4 = 0x01,
            DOMAINNAME = 0x03,
            IPV6 = 0x04
        }
        /// <summary>
        /// CMD byte of a request; only CONNECT is defined here.
        /// </summary>
        private enum CommandType : byte 
        {
            Connect = 0x01
        }

        /// <summary>
        /// Holds one request's command, address and port; the setters validate the address and port
        /// so that MakeRequest can rely on them.
        /// </summary>
        private class FinSocksRequest
        {

		#region [Private Fields]
            private CommandType m_nCommandType;
            private IPAddress m_aIPAddress;
            private int m_nPort;
		#endregion


		#region [Internal Constructor] 

            internal FinSocksRequest(CommandType nCommandType, IPAddress aIPAddress, int nPort) 
            {
                this.CommandType = nCommandType;
                this.Address = aIPAddress;
                this.Port = nPort;
            }
		#endregion


		#region [Internal Properties]
            internal CommandType CommandType 
            {
                get 
                {
                    return m_nCommandType;
                }
                set 
                {
                    m_nCommandType = value;
                }
            }

            internal IPAddress Address 
            {
                get 
                {
                    return m_aIPAddress;
                }
                set 
                {
                    if(value == null)
                        throw new ArgumentNullException();
                    m_aIPAddress = value;
                }
            }

            internal int Port 
            {
                get 
                {
                    return m_nPort;
                }
                set 
                {
                    if(value < 0 || value > 65535)
                        throw new ArgumentException();
                    m_nPort = value;
                }
            }
		#endregion


		#region [Internal Methods]
            internal byte[] MakeRequest() 
            {
                byte[] vbAddress = m_aIPAddress.GetAddressBytes();
                // The layout is VER, CMD, RSV, ATYP, the address and two port bytes, so an IPv4
                // request is 4 + 4 + 2 = 10 bytes and an IPv6 request is 4 + 16 + 2 = 22 bytes.
                int nBufferLen = 4 + vbAddress.Length + 2;
                byte[] vbRequest = new byte[nBufferLen];

                vbRequest[0] = FinSocks5.VERSION;
                vbRequest[1] = (byte)m_nCommandType;
                vbRequest[2] = 0; // reserved
                            
                AddressFamily aAddressFamily = m_aIPAddress.AddressFamily;
                // Only IPv4 and IPv6 addresses can be encoded; other address families throw
                // InvalidOperationException.
                switch(aAddressFamily) 
                {
                    case AddressFamily.InterNetwork: // IPV4
                        vbRequest[3] = (byte)AddressType.IPV4;
                        break;
                    case AddressFamily.InterNetworkV6: // IPV6
                        vbRequest[3] = (byte)AddressType.IPV6;
                        break;
                    default: 
                        throw new InvalidOperationException();
                }
                for(int i = 0; i < vbAddress.Length; i++)
                    vbRequest[4 + i] = vbAddress[i];

                // The port is written big-endian: 8080 gives 8080 >> 8 = 31 and 8080 & 0xff = 144.
                vbRequest[nBufferLen - 2] = (byte)(m_nPort >> 8);
                vbRequest[nBufferLen - 1] = (byte)(m_nPort & 0xff);

                return vbRequest;
            }

            internal void Send(Stream aWriteStream, Stream aReadStream) 
            {
                if(aWriteStream == null || aReadStream == null)
                    throw new ArgumentNullException();

                byte[] vbRequest = this.MakeRequest();
                aWriteStream.Write(vbRequest, 0, vbRequest.Length);
                // Flushing pushes the buffered request out to the server before the blocking read
                // of the reply begins.
                aWriteStream.Flush();

                this._Receive(aReadStream);
            }
		#endregion


		#region [Private Methods]

            /// <summary>
            /// Reads the whole reply (VER, REP, RSV, ATYP, bound address and port) before checking
            /// REP, so the reply is fully consumed whether it reports success or failure. The bound
            /// address and port are discarded.
            /// </summary>
            private void _Receive(Stream aStream) 
            {
                byte bVersion = FinSocks5._ReadByte(aStream);
                byte bReply = FinSocks5._ReadByte(aStream);
                byte bReserved = FinSocks5._ReadByte(aStream);
                AddressType nAddressType = (AddressType)FinSocks5._ReadByte(aStream);
                byte[] vbAddress = FinSocks5._ReadAddress(aStream, nAddressType);
                int nPort = FinSocks5._ReadPort(aStream);

                // Any nonzero reply code is a refusal and becomes a ProxyError carrying the
                // message from _GetReplyErrorMessage.
                if(bReply != 0)
                {
                    string sErrorMessage = FinSocks5._GetReplyErrorMessage(bReply);
                    throw new FinCommServiceException(FinCommServiceExceptionCode.ProxyError, sErrorMessage);
                }
            }
		#endregion

        }
        #endregion

    }
}
