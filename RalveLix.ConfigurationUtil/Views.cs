using RalveLix.ConfigurationUtil.Model;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalveLix.ConfigurationUtil
{
    /// <summary>
    /// A tab of the utility: the main window shows the views in TabOrder and saves through them.
    /// </summary>
    public abstract class ViewBase : UserControl
    {
        public abstract string TabTitle { get; }
        public abstract long TabOrder { get; }

        /// <summary>
        /// False when a setting could not be saved.
        /// </summary>
        public abstract bool Save();

        // The size the views' designer layouts are anchored to.
        protected override Size DefaultSize => new Size(557, 600);
    }

    /// <summary>
    /// One network card: its cameras and instance number, and its address, netmask and gateway to edit.
    /// </summary>
    public class NetworkInterfaceEntryControl : UserControl
    {
        private readonly TextBox _ip = new TextBox { Name = "txtIP", Bounds = new Rectangle(6, 84, 120, 20) };
        private readonly TextBox _netmask = new TextBox { Name = "txtNetmask", Bounds = new Rectangle(136, 84, 120, 20) };
        private readonly TextBox _gateway = new TextBox { Name = "txtGateway", Bounds = new Rectangle(266, 84, 120, 20) };
        private readonly CheckBox _ignore = new CheckBox { Name = "chkIgnore", Text = "Ignore", Bounds = new Rectangle(400, 84, 90, 20) };

        public NetworkInterfaceEntryControl(NetworkInterfaceInfo port)
        {
            NICPortEntry = port;
            // The system knows nothing of Ignore, and the instance number is kept only in the configuration.
            var saved = ApplicationInfo.Ei11.Configuration.NetworkInterfaces.FirstOrDefault(x => x.InterfaceName == port.InterfaceName);
            port.Ignore = saved?.Ignore ?? false;
            (_ip.Text, _netmask.Text, _gateway.Text, _ignore.Checked) = (port.IP, port.Netmask, port.Gateway, port.Ignore);
            Size = new Size(500, 108);
            Controls.Add(new CameraPortInstanceControl(saved ?? port) { Location = new Point(0, 0) });
            Controls.Add(new Label { Text = "IP address", Bounds = new Rectangle(6, 68, 120, 16) });
            Controls.Add(new Label { Text = "Netmask", Bounds = new Rectangle(136, 68, 120, 16) });
            Controls.Add(new Label { Text = "Gateway", Bounds = new Rectangle(266, 68, 120, 16) });
            Controls.AddRange(new Control[] { _ip, _netmask, _gateway, _ignore });
        }

        public NetworkInterfaceInfo NICPortEntry { get; }
        public string IP => _ip.Text;
        public string Netmask => _netmask.Text;
        public string Gateway => _gateway.Text;
        public bool Ignore => _ignore.Checked;

        public bool ValueChanged => IP != NICPortEntry.IP || Netmask != NICPortEntry.Netmask || Gateway != NICPortEntry.Gateway || Ignore != NICPortEntry.Ignore;
    }
}
