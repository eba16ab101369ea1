// Stand-in for the central server's helpers that the licence activation wizard calls. The server is
// this machine (setting CentralServerAddress, 127.0.0.1 unless set) and has no licence installed:
// only the licence server could install one, and its stand-in refuses every request.
using System;
using System.ComponentModel;
using System.Configuration;
using System.Net;

namespace CentralServer
{
    public static class ServerHelpers
    {
        /// <summary>The server's address: the CentralServerAddress app setting, else this machine.</summary>
        private static string ServerAddress
        {
            get { return ConfigurationManager.AppSettings["CentralServerAddress"] ?? IPAddress.Loopback.ToString(); }
        }

        /// <summary>Whether the server can be reached: its address must resolve.</summary>
        public static bool CheckServer()
        {
            try
            {
                return Dns.GetHostAddresses(ServerAddress).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The licence installed on the server; null, as none is installed.</summary>
        public static License GetLicense()
        {
            if (!CheckServer())
                throw new InvalidOperationException(string.Format("The server at {0} cannot be reached.", ServerAddress));
            return null;
        }

        /// <summary>The display name of the licence's edition.</summary>
        public static string GetLicenseEditionName(License license)
        {
            var field = typeof(ProductTypes).GetField(license.ProductType.ToString());
            var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : license.ProductType.ToString();
        }
    }
}
