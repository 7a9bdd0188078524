/*
 * Holds the settings for a SOCKS 5 proxy: host, port and optional credentials. The constructor
 * validates them and fixes them for the object's lifetime, and the properties expose them
 * read-only.
 */
using System;
using System.Net;


namespace Galvira.FinTS
{
    public class FinSocks5Proxy
    {
        #region [Private Fields]
		private readonly string m_sAddress;
		private readonly int m_nPort;
        private readonly string m_sUserName;
        private readonly string m_sPassword;
        #endregion


        #region [Public Constructors]
        public FinSocks5Proxy(string sAddress, int nPort) :this(sAddress, nPort, null, null)
        {
        }
        /// <summary>
        /// Username and password may be null, which means a proxy without authentication. When set,
        /// each is limited to 255 characters, the most a SOCKS 5 length byte can express.
        /// </summary>
        public FinSocks5Proxy(string sAddress, int nPort, string sUserName, string sPassword)
        {
            if(sAddress == null)
                throw new ArgumentNullException();
            if(sAddress.Length == 0)
                throw new ArgumentException();
            // The port must lie in the TCP range 0 to 65535.
            if(nPort < 0 || nPort > 65535)
                throw new ArgumentException();
            if(sUserName != null && sUserName.Length > 255)
                throw new ArgumentException();
            if(sPassword != null && sPassword.Length > 255)
                throw new ArgumentException();

            // An absolute URI is reduced to its host part; any port inside the URI is ignored,
            // since only nPort is stored.
            if(Uri.IsWellFormedUriString(sAddress, UriKind.Absolute))
            {
                Uri uri = new Uri(sAddress);
                sAddress = uri.Host;
            }

            // After that, the address must be a DNS name or an IPv4 or IPv6 literal; any other
            // host name type throws ArgumentException.
            UriHostNameType hostnameType = Uri.CheckHostName(sAddress);
            if(hostnameType != UriHostNameType.Dns && hostnameType != UriHostNameType.IPv4 && hostnameType != UriHostNameType.IPv6) 
                throw new ArgumentException();

            this.m_sAddress = sAddress;
            this.m_nPort = nPort;
            this.m_sUserName = sUserName;
            this.m_sPassword = sPassword;
        }
        #endregion


        #region [Public Properties]
        /// <summary>
        /// Host name where the Socks 5 server can be found.
        /// </summary>
        public string Address 
        {
            get 
            {
                return m_sAddress; 
            }
        }

        /// <summary>
        /// TCP port number where the Socks 5 server can be found.
        /// </summary>
        public int Port 
        {
            get 
            {
                return m_nPort; 
            }
        }

        public string UserName 
        {
            get 
            {
                return m_sUserName; 
            }
        }

        public string Password 
        {
            get 
            {
                return m_sPassword; 
            }
        }
        #endregion

    }
}
