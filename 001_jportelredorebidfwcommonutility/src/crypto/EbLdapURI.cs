/*
 * Splits an LDAP URL into host, port, distinguished name and attribute, and can resolve the host
 * to an IPv4 address. The constructor only stores the text; Parse must be called before the
 * getters return anything but the defaults (empty strings and port 389). GetURI rebuilds a
 * server-only form without the DN.
 */
using System;
using System.Web;
using System.Net;
using System.Net.Sockets;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// LDAPサーバのURI情報を管理するクラス
    /// </summary>
    public class EbLdapURI
    {
        internal string uri = "";
        internal string host = "";
        internal int port = 389;
        internal string dn = "";
        internal string attribute = "";

        public EbLdapURI(string argURI)
        {
            uri = argURI;
        }

        /// <summary>
        /// ldapURLの解析。
        /// </summary>
        /// <exception cref="UriFormatException"/>
        public void Parse()
        {
            string str = uri.Trim();
            string scheme = "ldap";
            if (str.StartsWith(scheme))
            {
                str = str.Substring(scheme.Length);
            }
            else
            {
                // Text that does not start with "ldap" leaves all fields at their defaults and
                // raises no error.
                return;
            }
            scheme = "://";
            if (!str.StartsWith(scheme))
            {
                // 最低限のチェック
                throw new UriFormatException("invalid uri: " + str);
            }
            str = str.Substring(scheme.Length);
            int i = str.IndexOf("/");
            if (i == -1)
            {
                i = str.Length;
            }
            string hostPort = str.Substring(0, i);
            // Without a colon the default port 389 stays; "h:" or "h:x" fails int.Parse and
            // becomes a UriFormatException.
            int j = hostPort.IndexOf(":");
            if (j != -1)
            {
                host = hostPort.Substring(0, j);
                try
                {
                    port = int.Parse(hostPort.Substring(j + 1));
                }
                catch (FormatException)
                {
                    throw new UriFormatException("invalid port number: " + str);
                }
            }
            else
            {
                host = hostPort;
            }
            if (i + 1 >= str.Length)
            {
                return;
            }
            dn = str.Substring(i + 1);
            i = dn.IndexOf("?");
            if (i == -1)
            {
                // UrlDecode also turns "+" into a space.
                dn = HttpUtility.UrlDecode(dn);
                return;
            }
            if (i + 1 < dn.Length)
            {
                attribute = HttpUtility.UrlDecode(dn.Substring(i + 1).Split('?')[0]);
            }
            dn = dn.Substring(0, i);
            dn = HttpUtility.UrlDecode(dn);

            return;
        }

        public static bool IsLdapURI(string argURI)
        {
            if (argURI.Trim().IndexOf("ldap") != 0)
            {
                return false;
            }
            return true;
        }

        public string GetOriginalURI()
        {
            return uri;
        }

        public string GetURI()
        {
            return "ldap://" + host + ":" + port + "/";
        }

        public string GetHost()
        {
            return host;
        }

        public string GetHostAddress()
        {
            return GetHostAddress(host);
        }

        public static string GetHostAddress(string argHost)
        {
            string hostAddress = "";
            System.Net.IPAddress[] ipaddress = null;
            try
            {
                ipaddress = Dns.GetHostAddresses(argHost);
            }
            catch (SocketException)
            {
                throw new ArgumentException("host not found: " + argHost);
            }
            // Returns the first IPv4 address in resolver order; a host with only IPv6 addresses
            // gives "".
            foreach (System.Net.IPAddress ipaddr in ipaddress)
            {
                if (ipaddr.AddressFamily == AddressFamily.InterNetwork)
                {
                    hostAddress = ipaddr.ToString();
                    break;
                }
            }

            return hostAddress;
        }

        public int GetPort()
        {
            return port;
        }

        public string GetDN()
        {
            return dn;
        }

        public string GetDN(string argDefaultDN)
        {
            // Lets callers supply a base DN when the URL had none.
            if (dn.Length == 0)
            {
                return argDefaultDN;
            }
            return dn;
        }

        public string GetAttribute()
        {
            return attribute;
        }
    }
}
