using NetworkDevices;
using RalveLix.Configuration.ConfigItems;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RalveLix.ConfigurationUtil.Model
{
    public enum ConfigurationErrorCode
    {
        Success,
        NetworkPortInvalid,
        NetworkIPAddressInvalid,
        NetworkSubnetMaskInvalid,
        NetworkGatewayInvalid,
        ElevationRequired,
        ConfigurationFailed,
        AppIsNotInstalled,
        AppNotSupported
    }

    /// <summary>
    /// A program of the product whose settings the utility edits.
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// The inspection program; its configuration is the one every instance and the server read.
        /// </summary>
        public static readonly ApplicationInfo Ei11 = new ApplicationInfo();

        /// <summary>
        /// Installed when the product's settings folder is there.
        /// </summary>
        public bool IsInstalled => Directory.Exists(GlobalConstants.CameraSettingsRoot);

        public CommonConfiguration Configuration => GlobalConstants.Common;

        public override string ToString() => nameof(Ei11);
    }

    public class CogCameraInfo
    {
        public string SerialNumber { get; set; }
        public string CameraIP { get; set; }

        /// <summary>
        /// The address of the network card the camera is reached through.
        /// </summary>
        public string HostIP { get; set; }

        /// <summary>
        /// False when the camera is not on the subnet of that card, so it cannot acquire.
        /// </summary>
        public bool IsCameraIpValid { get; set; }
    }

    public static class CameraHelper
    {
        private static List<CogCameraInfo> _cameras;

        /// <summary>
        /// The GigE cameras on the machine's network cards, discovered once until ClearCache.
        /// </summary>
        public static List<CogCameraInfo> CogCameraList
        {
            get
            {
                if (_cameras == null)
                {
                    var ports = NetworkPortHelper.GetNICPortListFromSystem();
                    _cameras = GigECameras.Discover().Select(c =>
                    {
                        var host = ports.FirstOrDefault(p => p.IP == c.HostIP);
                        return new CogCameraInfo { SerialNumber = c.SerialNumber, CameraIP = c.CameraIP, HostIP = c.HostIP,
                            IsCameraIpValid = host != null && SameSubnet(c.CameraIP, host.IP, host.Netmask) };
                    }).ToList();
                }
                return _cameras;
            }
        }

        public static void ClearCache() => _cameras = null;

        private static bool SameSubnet(string ip1, string ip2, string netmask)
        {
            var (a, b, mask) = (Helper.IPAddressToIntArray(ip1), Helper.IPAddressToIntArray(ip2), Helper.IPAddressToIntArray(netmask));
            return a.Length == 4 && b.Length == 4 && mask.Length == 4 && Enumerable.Range(0, 4).All(i => (a[i] & mask[i]) == (b[i] & mask[i]));
        }
    }

    public static class NetworkPortHelper
    {
        /// <summary>
        /// The machine's network cards with their first IPv4 address, netmask and gateway ("" when none).
        /// </summary>
        public static List<NetworkInterfaceInfo> GetNICPortListFromSystem() => NetworkInterface.GetAllNetworkInterfaces().Select(n =>
        {
            var properties = n.GetIPProperties();
            var address = properties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            var gateway = properties.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
            return new NetworkInterfaceInfo { InterfaceName = n.Name, IP = $"{address?.Address}", Netmask = $"{address?.IPv4Mask}", Gateway = $"{gateway?.Address}" };
        }).ToList();

        public static bool ValidatePortName(string portName) => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.Name == portName);

        public static void SetNICPortIP(string portName, string ipAddress, string subnetMask, string gateway) =>
            NetworkCards.SetAddress(portName, ipAddress, subnetMask, gateway);
    }
}
