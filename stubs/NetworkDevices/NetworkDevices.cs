// Stand-in for what the PC does outside the program for the configuration utility: the GigE Vision discovery of
// the cameras on its network cards, and applying an address to a network card. These machines have no GigE
// cameras and the utility must not change their cards, so the cameras are listed in a file and an address applied
// to a card of this machine is only recorded.
using RalveLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace NetworkDevices
{
    public static class GigECameras
    {
        /// <summary>
        /// One camera a line: "serial cameraIP hostIP", hostIP being the address of the card it is reached through.
        /// </summary>
        public static string ListFile => Path.Combine(GlobalConstants.CameraSettingsRoot, "GigECameras.txt");

        public static IEnumerable<(string SerialNumber, string CameraIP, string HostIP)> Discover() =>
            !File.Exists(ListFile) ? Enumerable.Empty<(string, string, string)>() :
            File.ReadAllLines(ListFile).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length == 3).Select(f => (f[0], f[1], f[2])).ToList();
    }

    public static class NetworkCards
    {
        /// <summary>
        /// Each applied address as a line "card ip netmask gateway".
        /// </summary>
        public static string AppliedFile => Path.Combine(GlobalConstants.CameraSettingsRoot, "NetworkCardsApplied.txt");

        /// <summary>
        /// A card this machine lacks cannot take an address.
        /// </summary>
        public static void SetAddress(string card, string ip, string netmask, string gateway)
        {
            if (!NetworkInterface.GetAllNetworkInterfaces().Any(n => n.Name == card))
            {
                throw new ArgumentException($"This machine has no network card {card}", nameof(card));
            }
            File.AppendAllText(AppliedFile, $"{card} {ip} {netmask} {gateway}".TrimEnd() + Environment.NewLine);
        }
    }
}
