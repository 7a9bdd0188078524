/*
 * Carries one request/response message pair at a time over a TCP connection, optionally through a
 * SOCKS5 proxy that all instances share. Connect splits an optional ":port" suffix off the
 * address, resolves the host, and opens the socket either to the target or to the proxy. When a
 * proxy is used, it then negotiates authentication and asks the proxy to reach the target.
 * SendReceive writes a buffer through an optional output filter and reads the reply through an
 * optional input filter. Socket failures are translated into FinCommServiceException codes, and
 * Connect must succeed before SendReceive is used.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Galvira.FinTS
{
    public class FinCommServiceTcp : IFinCommService
    {
        /// <summary>
        /// Milliseconds, so 30 seconds. It is applied only to ReceiveTimeout, so it limits how long
        /// a read waits for the response and not how long connecting or sending may take.
        /// </summary>
        private const int TIMEOUT = 30000;
        /// <summary>
        /// Static, so assigning Proxy changes how every instance's later Connect behaves.
        /// Connections that are already open are not affected.
        /// </summary>
        private static FinSocks5Proxy g_aProxy;

        public static FinSocks5Proxy Proxy
        {
            get
            {
                return g_aProxy;
            }
            set
            {
                g_aProxy = value;
            }
        }

        public FinCommServiceTcp()
        {
        }

        /// <summary>
        /// Becomes Connected only after the whole connect sequence, including any proxy handshake,
        /// has succeeded. Disconnect sets it back to Disconnected.
        /// </summary>
        FinCommServiceState m_nState;
        public FinCommServiceState State
        {
            get
            {
                return m_nState;
            }
        }

        /// <summary>
        /// Holds the address exactly as passed to Connect, including any port suffix.
        /// </summary>
        string m_sCommAddress;
        public string CommAddress
        {
            get
            {
                return m_sCommAddress;
            }
        }

        /// <summary>
        /// Always null, because the suffix argument of Connect is never stored.
        /// </summary>
        public string CommAddressSuffix
        {
            get
            {
                return null;
            }
        }

        IFinFilter m_aFilter;

        public void Connect(string sCommAddress, string sCommAddressSuffix, IFinFilter aFilter)
        {
            if (sCommAddress == null)
                throw new ArgumentNullException();
            if (sCommAddress.Length == 0)
                throw new ArgumentOutOfRangeException();
            if (m_nState == FinCommServiceState.Connected)
                throw new InvalidOperationException("CommService instance is already connected.");

            m_sCommAddress = sCommAddress;
            m_aFilter = aFilter;

            //
            // Parse out the port number suffix, if any.
            //
            int nPort = 3000;
            // The text after the last colon is tried as a port, so "host:4000" gives host "host"
            // and port 4000. The host is cut only after Parse succeeds, so for a suffix that is
            // not a number the whole string stays the host and the port stays 3000.
            int nColonPos = sCommAddress.LastIndexOf(':');
            if (nColonPos >= 0)
            {
                try
                {
                    nPort = Int32.Parse(sCommAddress.Substring(nColonPos + 1));
                    sCommAddress = sCommAddress.Substring(0, nColonPos);
                }
                catch
                {
                    // Just keep the orig comm address then
                }
            }

            // Resolution happens before any socket exists, so an unusable address fails with
            // BadCommAddress without opening a connection.
            IPAddress ipAddress = _IPAddressFromCommAddress(sCommAddress);

            //
            // Establish the TCP connection and proxy authentication session, if necessary.
            //
            try
            {
                //
                // Connect to the TCP server.
                //
                m_aTcpClient = new TcpClient();
                m_aTcpClient.ReceiveTimeout = TIMEOUT;
                if (g_aProxy == null)
                {
                    m_aTcpClient.Connect(ipAddress, nPort);
                }
                else
                {
                    // The proxy host is resolved the same way as the target. The target itself was
                    // already resolved locally and is handed to the proxy as an IP address.
                    System.Net.IPAddress proxyAddress = _IPAddressFromCommAddress(g_aProxy.Address);
                    m_aTcpClient.Connect(proxyAddress, g_aProxy.Port);
                }
                m_aNetStream = m_aTcpClient.GetStream();

                //
                // If using a proxy, talk SOCKS5.
                //
                if (g_aProxy != null)
                {
                    byte[] aSupportedMethods;
                    // In SOCKS5, method 0 means no authentication and method 2 means
                    // username/password. Method 2 is offered only when both credentials are
                    // non-empty.
                    if (g_aProxy.UserName != null && g_aProxy.UserName.Length > 0 &&
                            g_aProxy.Password != null && g_aProxy.Password.Length > 0)
                    {
                        aSupportedMethods = new byte[] { 0, 2 };
                    }
                    else
                    {
                        aSupportedMethods = new byte[] { 0 };
                    }

                    byte bAuthMethod = FinSocks5.NegotiateAuthenticationMethod(m_aNetStream, aSupportedMethods);

                    // Credentials are sent only if the proxy picked method 2. Otherwise the code
                    // goes straight to the connect request.
                    if (bAuthMethod == 2)
                    {
                        FinSocks5.Authenticate(m_aNetStream, g_aProxy.UserName, g_aProxy.Password);
                    }

                    FinSocks5.Connect(m_aNetStream, ipAddress, nPort);
                }

                // Set last, so any failure above leaves the state as it was and SendReceive will
                // keep refusing to run.
                m_nState = FinCommServiceState.Connected;
            }
            catch (SocketException Xnm)
            {
                // Only SocketException is translated here; other exceptions leave Connect
                // unchanged. This call always throws, so Connect never returns normally from this
                // branch.
                _RethrowSocketException(Xnm);
            }
        }

        TcpClient m_aTcpClient;
        NetworkStream m_aNetStream;


        /// <summary>
        /// The stream is disposed before the client is closed. Only socket errors are swallowed,
        /// and the finally block marks the instance Disconnected even if closing throws. The filter
        /// is cleared even when not connected, so calling Disconnect twice is harmless.
        /// </summary>
        public void Disconnect()
        {
            if (m_nState == FinCommServiceState.Connected)
            {
                try
                {
                    m_aNetStream.Dispose();
                    m_aTcpClient.Close();
                    m_aTcpClient = null;
                }
                catch (SocketException)
                {
                    // Ignore socket errors on disconnect.
                }
                finally
                {
                    m_nState = FinCommServiceState.Disconnected;
                }
            }
            m_aFilter = null;
        }

        public FinMessageBuffer SendReceive(FinMessageBuffer aReqBuf, Action<string> fnAppendTrace)
        {
            //
            // Validate input args.
            //
            if (aReqBuf == null)
                throw new ArgumentNullException();
            // Only the Disconnected state is rejected; any other state is allowed through.
            if (State == FinCommServiceState.Disconnected)
                throw new InvalidOperationException("There is no established connection.");

            //
            // Process message exchange.
            //
            FinMessageBuffer aRespBuf = null;
            Stream aOut = null;
            try
            {
                aOut = m_aNetStream;
                if (m_aFilter != null)
                {
                    // A fresh filter wrapper is built around the network stream for each exchange.
                    // The Flush below is what pushes any data buffered by the filter onto the
                    // socket before the code waits for the reply.
                    aOut = m_aFilter.OutputFilter(aOut);
                }
                aReqBuf.Write(aOut);
                aOut.Flush();

                Stream aIn = m_aNetStream;
                if (m_aFilter != null)
                {
                    // The input side is wrapped only after the request has been written, and a
                    // single response buffer is read from it.
                    aIn = m_aFilter.InputFilter(aIn);
                }
                aRespBuf = FinMessageBuffer.Read(aIn);
            }
            catch (IOException Xio)
            {
                // Read timeouts and connection drops usually arrive as an IOException wrapping a
                // SocketException. That inner error is mapped through the same table, and any
                // other I/O failure becomes ProtocolError.
                if (Xio.InnerException is SocketException)
                {
                    _RethrowSocketException((SocketException)Xio.InnerException);
                }
                else
                {
                    throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, "I/O Error", Xio);
                }
            }
            catch (SocketException Xnm)
            {
                _RethrowSocketException(Xnm);
            }

            return aRespBuf;
        }

        private IPAddress _IPAddressFromCommAddress(string sCommAddress)
        {
            IPAddress ipAddress = null;

            UriHostNameType uriType = Uri.CheckHostName(sCommAddress);
            switch (uriType)
            {
                case UriHostNameType.IPv4:
                case UriHostNameType.IPv6:
                    ipAddress = IPAddress.Parse(sCommAddress);
                    break;

                case UriHostNameType.Dns:
                    ipAddress = _ResolveDns(sCommAddress);
                    break;

                default:
                    throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress);
            }

            return ipAddress;
        }

        private IPAddress _ResolveDns(string sCommAddress)
        {
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(sCommAddress);
                IPAddress[] aAddress = hostEntry.AddressList;

                // Prefer IPv4 over IPv6.
                foreach (IPAddress eAddress in aAddress)
                {
                    if (eAddress.AddressFamily == AddressFamily.InterNetwork)
                        return eAddress;
                }
                foreach (IPAddress eAddress in aAddress)
                {
                    if (eAddress.AddressFamily == AddressFamily.InterNetworkV6)
                        return eAddress;
                }
                return aAddress[0];
            }
            catch (SocketException Xnm)
            {
                // DNS socket failures become BadCommAddress, with the original exception kept as
                // the inner exception.
                throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, Xnm.Message, Xnm);
            }
        }

        /// <summary>
        /// Always throws and never returns. Name lookup failures and refused, unreachable or
        /// timed-out connections map to ConnectFailure. Resets and aborts map to ConnectionClosed.
        /// NetworkDown, NetworkReset and every unlisted code map to ProtocolError.
        /// </summary>
        void _RethrowSocketException(SocketException xSocket)
        {
            FinCommServiceExceptionCode nCode;

            switch (xSocket.SocketErrorCode)
            {
                case SocketError.HostNotFound:
                case SocketError.TryAgain:
                case SocketError.NoData:
                    nCode = FinCommServiceExceptionCode.ConnectFailure;
                    break;

                case SocketError.NetworkDown:
                case SocketError.NetworkReset:
                    nCode = FinCommServiceExceptionCode.ProtocolError;
                    break;

                case SocketError.TimedOut:
                case SocketError.ConnectionRefused:
                case SocketError.NetworkUnreachable:
                case SocketError.HostDown:
                case SocketError.HostUnreachable:
                    nCode = FinCommServiceExceptionCode.ConnectFailure;
                    break;

                case SocketError.ConnectionReset:
                case SocketError.ConnectionAborted:
                    nCode = FinCommServiceExceptionCode.ConnectionClosed;
                    break;

                default:
                    nCode = FinCommServiceExceptionCode.ProtocolError;
                    break;
            }

            throw new FinCommServiceException(nCode, "Socket Error", xSocket);
        }
    }
}
