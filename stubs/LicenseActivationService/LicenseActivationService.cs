// Stand-in for the licence server's activation service. It refuses every activation, import,
// request, deactivation and removal (it throws, since the wizard counts any result as success),
// verifies no licence file and makes no key. Only GenerateSystemData does its full job: it returns
// this machine's system data, the file an offline activation sends to the vendor.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using CentralServer;
using CentralServer.ServiceContracts;

namespace Garvanex.Wizards.Infrastructure.Tools
{
    public class LicenseActivationService
    {
        public License ActivateLicenseKeyOnline(Guid purchaseId)
        {
            throw Refuse(string.Format("to activate license key {0}", purchaseId.ToString("D").ToUpperInvariant()));
        }

        public License ImportLicense(byte[] data)
        {
            throw Refuse(string.Format("to import the license file ({0} bytes)", data.Length));
        }

        public License ActivateFreeFullHdLicense(FreeFullHdRequestForm form)
        {
            throw Refuse(string.Format("the free Full HD license request of {0} <{1}>", form.Name, form.Email));
        }

        public License ActivateTrialLicense(FreeFullHdRequestForm form)
        {
            throw Refuse(string.Format("the trial license request of {0} <{1}>", form.Name, form.Email));
        }

        public License DeactivateOnline()
        {
            throw Refuse("to deactivate the license");
        }

        public License RemoveLicense()
        {
            throw Refuse("to remove the license");
        }

        /// <summary>A licence file must carry the licence server's signature; the stand-in can verify none, so it reads none.</summary>
        public bool TryReadLicense(byte[] data, out License license)
        {
            license = null;
            return false;
        }

        /// <summary>This machine's system data as text lines: the machine, its system and its network adapters.</summary>
        public byte[] GenerateSystemData()
        {
            var text = new StringBuilder();
            text.AppendLine("MachineName=" + Environment.MachineName);
            text.AppendLine("OSVersion=" + Environment.OSVersion.VersionString);
            text.AppendLine("Is64BitOperatingSystem=" + Environment.Is64BitOperatingSystem);
            text.AppendLine("ProcessorCount=" + Environment.ProcessorCount);
            if (File.Exists("/etc/machine-id"))
                text.AppendLine("MachineId=" + File.ReadAllText("/etc/machine-id").Trim());
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces().Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                text.AppendLine("NetworkAdapter=" + adapter.Name + " " + string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))));
            text.AppendLine("ServerProductType=" + InformationHelper.GetServerProductType());
            text.AppendLine("Generated=" + DateTime.UtcNow.ToString("u"));
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static Exception Refuse(string request)
        {
            return new InvalidOperationException(string.Format("The license server refused {0}: it accepts no license on this machine.", request));
        }
    }
}
