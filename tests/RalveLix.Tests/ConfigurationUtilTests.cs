using NetworkDevices;
using RalveLix.Configuration;
using RalveLix.Configuration.ConfigItems;
using RalveLix.ConfigurationUtil;
using RalveLix.ConfigurationUtil.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// The configuration utility's Network tab in its main window, on the loopback card "lo" (127.0.0.1/8) that is
    /// the only card configured, with two cameras found on it: one on its subnet, one not.
    /// </summary>
    public class ConfigurationUtilTests
    {
        public ConfigurationUtilTests()
        {
            TestEnvironment.ResetFolders();
            GlobalConstants.Common.DesiredInstances = 2;
            // InstanceNumber 3 exceeds DesiredInstances 2; the form brings it down to 2, as the
            // instance test checks.
            GlobalConstants.Common.NetworkInterfaces = new List<NetworkInterfaceInfo>
            {
                new NetworkInterfaceInfo { InterfaceName = "lo", IP = "127.0.0.1", Netmask = "255.0.0.0", InstanceNumber = 3 }
            };
            File.WriteAllLines(GigECameras.ListFile, new[] { "21345678 127.0.0.10 127.0.0.1", "21349999 10.1.1.5 127.0.0.1" });
            // The list is cached; without this, a list read by an earlier test would be shown.
            CameraHelper.ClearCache();
        }

        /// <summary>
        /// Shows the main window on an STA thread, as Main does, and runs the test there.
        /// </summary>
        static void InWindow(Action<MainForm> test)
        {
            Exception error = null;
            // WinForms controls need a single-threaded apartment. The exception is caught on this
            // thread because one escaping it would end the process instead of failing the test.
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new MainForm())
                    {
                        form.Show();
                        Application.DoEvents();
                        test(form);
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo rethrows on the test thread and keeps the original stack
            // trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Pre-order walk to any depth: each child comes before its own descendants, and the
        /// starting control itself is never included.
        /// </summary>
        static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

        /// <summary>
        /// Single throws unless exactly one entry control is visible, which holds with one
        /// configured card.
        /// </summary>
        static NetworkInterfaceEntryControl Entry(MainForm form) => All(form).OfType<NetworkInterfaceEntryControl>().Single(e => e.Visible);

        static T Find<T>(Control parent, string name) where T : Control => All(parent).OfType<T>().Single(c => c.Name == name);

        static string[] Cameras(MainForm form) => All(Entry(form)).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        static CommonConfiguration Saved() => ConfigBase.LoadFromFile<CommonConfiguration>(GlobalConstants.Common.FilePath, out _);

        [Fact]
        public void ConfigurationUtil_ListsTheConfiguredCardsWithAddressesAndCameras()
        {
            InWindow(form =>
            {
                var entry = Entry(form);
                Assert.Equal("lo", entry.NICPortEntry.InterfaceName);
                Assert.Equal(("127.0.0.1", "255.0.0.0"), (Find<TextBox>(entry, "txtIP").Text, Find<TextBox>(entry, "txtNetmask").Text));
                var items = All(entry).OfType<ListView>().Single().Items.Cast<ListViewItem>().ToArray();
                Assert.Equal(new[] { "21345678 (127.0.0.10)", "21349999 (10.1.1.5) ** Camera IP address issue detected" }, items.Select(i => i.Text));
                Assert.Equal(new[] { false, true }, items.Select(i => i.ForeColor == Color.Red));
            });
        }

        [Fact]
        public void ConfigurationUtil_SavesAGoodAddressAndRefusesABadOne()
        {
            InWindow(form =>
            {
                var entry = Entry(form);
                // "255.0" has two parts instead of four, so Save refuses it before writing
                // anything: no applied file appears and the saved mask stays 255.0.0.0.
                Find<TextBox>(entry, "txtNetmask").Text = "255.0";
                Assert.False(form.Save());
                Assert.False(File.Exists(NetworkCards.AppliedFile));
                Assert.Equal("255.0.0.0", Saved().NetworkInterfaces.Single().Netmask);

                Find<TextBox>(entry, "txtNetmask").Text = "255.255.0.0";
                Find<TextBox>(entry, "txtIP").Text = "127.0.0.2";
                Find<TextBox>(entry, "txtGateway").Text = "127.0.0.254";
                Assert.True(form.Save());
                Assert.Equal("Saved.", Find<Label>(form, "lblStatus").Text);
                // An applied line is the card name, address, mask and gateway, separated by
                // spaces.
                Assert.Equal(new[] { "lo 127.0.0.2 255.255.0.0 127.0.0.254" }, File.ReadAllLines(NetworkCards.AppliedFile));
                var saved = Saved().NetworkInterfaces.Single();
                Assert.Equal(("127.0.0.2", "255.255.0.0", "127.0.0.254"), (saved.IP, saved.Netmask, saved.Gateway));
            });
        }

        [Fact]
        public void ConfigurationUtil_InstanceNumberIsLimitedByDesiredInstancesAndSaved()
        {
            InWindow(form =>
            {
                var instance = All(Entry(form)).OfType<NumericUpDown>().Single();
                // Maximum follows DesiredInstances, and the configured 3 is shown as 2.
                Assert.Equal((2m, 2m), (instance.Maximum, instance.Value));
                instance.Value = 1;
                Assert.True(form.Save());
                Assert.Equal(1, Saved().NetworkInterfaces.Single().InstanceNumber);
            });
        }

        [Fact]
        public void ConfigurationUtil_RefreshFindsTheCamerasAgain()
        {
            InWindow(form =>
            {
                // The file is emptied, but the list still shows two cameras until Refresh rereads
                // it. An empty list shows the single item NONE.
                File.WriteAllText(GigECameras.ListFile, "");
                Assert.Equal(2, Cameras(form).Length);
                Find<Button>(form, "btnRefresh").PerformClick();
                Assert.Equal(new[] { "NONE" }, Cameras(form));
                File.WriteAllText(GigECameras.ListFile, "30000001 127.1.2.3 127.0.0.1");
                Find<Button>(form, "btnRefresh").PerformClick();
                Assert.Equal(new[] { "30000001 (127.1.2.3)" }, Cameras(form));
            });
        }

        [Fact]
        public void ConfigurationUtil_AddressRules()
        {
            // The code UpdateNetworkPort refuses each bad field with; the gateway may be empty.
            InWindow(form =>
            {
                var entry = Entry(form);
                // Only one field is bad at a time, and its good text is put back before the next,
                // so each code belongs to that field alone.
                foreach (var (box, bad, code) in new[]
                {
                    ("txtIP", "127.0.0", ConfigurationErrorCode.NetworkIPAddressInvalid),
                    ("txtNetmask", "mask", ConfigurationErrorCode.NetworkSubnetMaskInvalid),
                    ("txtGateway", "127.0.0.x", ConfigurationErrorCode.NetworkGatewayInvalid),
                })
                {
                    var text = Find<TextBox>(entry, box);
                    var good = text.Text;
                    text.Text = bad;
                    Assert.Equal(code, NetworkInterfaceView.UpdateNetworkPort("lo", entry.IP, entry.Netmask, entry.Gateway, false));
                    text.Text = good;
                }
            });
            // Outside the window, an unknown card name is refused with NetworkPortInvalid and an
            // empty gateway is accepted.
            Assert.Equal(ConfigurationErrorCode.NetworkPortInvalid, NetworkInterfaceView.UpdateNetworkPort("nosuchcard", "127.0.0.1", "255.0.0.0", "", false));
            Assert.Equal(ConfigurationErrorCode.Success, NetworkInterfaceView.UpdateNetworkPort("lo", "127.0.0.1", "255.0.0.0", "", false));

            // The instance limit follows DesiredInstances when it changes.
            var port = new CameraPortInstanceControl(GlobalConstants.Common.NetworkInterfaces.Single());
            // Lowering the count to 1 also lowers this port's InstanceNumber from 3 to 1.
            port.UpdateNumberOfInstances(ApplicationInfo.Ei11, 1);
            Assert.Equal((1, 1), (GlobalConstants.Common.DesiredInstances, port.NetworkInterfaceInfo.InstanceNumber));

            // A camera is valid only on the subnet of the card it is reached through (a card of this machine).
            File.WriteAllLines(GigECameras.ListFile, new[] { "1 127.200.0.1 127.0.0.1", "2 128.0.0.1 127.0.0.1", "3 10.0.0.2 10.0.0.1" });
            CameraHelper.ClearCache();
            Assert.Equal(new[] { true, false, false }, CameraHelper.CogCameraList.Select(c => c.IsCameraIpValid));
        }

        [Fact]
        public void ConfigurationUtil_GivenAnApplication_AppliesItsSavedCardsWithNoWindowAndExitsWithTheCode()
        {
            // The child process reads its configuration from disk, so the configuration is saved
            // first.
            GlobalConstants.Common.Save();
            var apply = TestEnvironment.StartMono("RalveLix.ConfigurationUtil.exe", "Ei11");
            Assert.True(apply.WaitForExit(30000));
            Assert.Equal((int)ConfigurationErrorCode.Success, apply.ExitCode);
            // With no gateway, the applied line has only three fields.
            Assert.Equal(new[] { "lo 127.0.0.1 255.0.0.0" }, File.ReadAllLines(NetworkCards.AppliedFile));

            // A card this machine lacks takes no address; the cards before it keep theirs.
            GlobalConstants.Common.NetworkInterfaces.Add(new NetworkInterfaceInfo { InterfaceName = "nosuchcard", IP = "10.0.0.1", Netmask = "255.0.0.0" });
            GlobalConstants.Common.Save();
            var missing = TestEnvironment.StartMono("RalveLix.ConfigurationUtil.exe", "Ei11");
            Assert.True(missing.WaitForExit(30000));
            Assert.Equal((int)ConfigurationErrorCode.ConfigurationFailed, missing.ExitCode);
            // The lo line now appears twice: the second run applied lo before failing on
            // nosuchcard, and the file is added to, not rewritten.
            Assert.Equal(new[] { "lo 127.0.0.1 255.0.0.0", "lo 127.0.0.1 255.0.0.0" }, File.ReadAllLines(NetworkCards.AppliedFile));

            var unknown = TestEnvironment.StartMono("RalveLix.ConfigurationUtil.exe", "Other");
            Assert.True(unknown.WaitForExit(30000));
            // An application name the utility does not know exits with AppNotSupported and no
            // window.
            Assert.Equal((int)ConfigurationErrorCode.AppNotSupported, unknown.ExitCode);
        }
    }
}
