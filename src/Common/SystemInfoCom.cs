/*
 * Looks up this host's first IPv4 address through DNS.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DALMELIO.Model.Common
{
    /// <summary>
    /// 系统信息公共方法
    /// </summary>
    public static class SystemInfoCom
    {
        /// <summary>
        /// 获取本机 IPv4 地址
        /// </summary>
        public static string GetLocalHostIPAddress()
        {
            // Takes the first InterNetwork entry of the host's own DNS record; with none, the
            // method returns null instead of throwing.
            IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? null : address.ToString();
        }
    }
}
