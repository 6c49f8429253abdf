/*
 * Lists the cameras whose host IP matches one network interface and lets the user set an app
 * instance number for that interface. The constructor stores the interface before
 * InitializeComponent, and LoadData runs after it because it fills the designer's controls.
 * UpdateNumberOfInstances changes the Ei11 desired count and reloads, which resets the spinner's
 * maximum. Spinner changes are written back to the stored interface.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalveLix.ConfigurationUtil.Model;

namespace RalveLix.ConfigurationUtil
{
    public partial class CameraPortInstanceControl : UserControl
    {
        private NetworkInterfaceInfo _networkInterfaceInfo;
        public CameraPortInstanceControl(NetworkInterfaceInfo networkInterfaceInfo)
        {
            this._networkInterfaceInfo = networkInterfaceInfo;
            this.InitializeComponent();
            this.LoadData();
        }

        private void LoadData()
        {
            this.lblCamPort.Text = $"{_networkInterfaceInfo.InterfaceName}";
            listCamPort.Items.Clear(); 
            foreach (var camera in CameraHelper.CogCameraList)
            {
                if (camera.HostIP == this._networkInterfaceInfo.IP)
                {
                    // Cameras with an invalid IP get a warning suffix here, and red text plus a
                    // tooltip below.
                    var li = listCamPort.Items.Add(new ListViewItem($"{camera.SerialNumber} ({camera.CameraIP})" + (camera.IsCameraIpValid ? string.Empty : " ** Camera IP address issue detected")));
                    if (!camera.IsCameraIpValid)
                    {
                        li.ForeColor = Color.Red;
                        li.ToolTipText = "The camera is on a different subnet than the network connection to which it is connected." +
                                         Environment.NewLine + "This camera cannot be used for image acquisitions.";
                    }
                }
            }

            // With no matching camera, a single "NONE" row is shown in the list.
            if (listCamPort.Items.Count == 0)
            {
                listCamPort.Items.Add(@"NONE");
            }

            // The spinner is set up only when Ei11 is installed and its configuration lists this
            // IP; otherwise it keeps its designer values.
            if (ApplicationInfo.Ei11.IsInstalled && ApplicationInfo.Ei11.Configuration.NetworkInterfaces.Any(x => x.IP == this._networkInterfaceInfo.IP))
            {
                var currentConfigInstances = ApplicationInfo.Ei11.Configuration.NetworkInterfaces.First(x => x.IP == this._networkInterfaceInfo.IP).InstanceNumber;
                this.nudCamPortApp.Maximum = ApplicationInfo.Ei11.Configuration.DesiredInstances;
                // The stored number is capped at the maximum: for example, a maximum of 2 and a
                // stored 3 give 2.
                this.nudCamPortApp.Value = this.nudCamPortApp.Maximum > currentConfigInstances ? currentConfigInstances : this.nudCamPortApp.Maximum;
            }

        }

        public void UpdateNumberOfInstances(ApplicationInfo app, int value)
        {
            // For any other app, only the reload happens.
            if (app == ApplicationInfo.Ei11)
            {
                ApplicationInfo.Ei11.Configuration.DesiredInstances = value;
            }
            this.LoadData();
        }

        public NetworkInterfaceInfo NetworkInterfaceInfo => this._networkInterfaceInfo;

        private void nudCamPortApp_ValueChanged(object sender, EventArgs e)
        {
            // This updates the interface object that the NetworkInterfaceInfo property returns.
            _networkInterfaceInfo.InstanceNumber = (int)this.nudCamPortApp.Value;
        }
    }
}
