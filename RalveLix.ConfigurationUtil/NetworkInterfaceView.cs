/*
 * Shows one entry control per network port the system reports, rebuilding them each time the view
 * becomes visible or refresh is clicked, and shows only ports also listed in the Ei11
 * configuration. Save sends each visible, changed entry through UpdateNetworkPort, which validates
 * the values, applies them to the adapter via _UpdateNIC, then writes them into the Ei11
 * configuration and saves it. UpdateNetworkPortsFromCfg reapplies every interface stored in that
 * configuration. The static methods report outcomes as ConfigurationErrorCode values and catch
 * exceptions instead of rethrowing.
 */
using RalveLix.Configuration;
using RalveLix.ConfigurationUtil.Model;
using RalveLix.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalveLix.ConfigurationUtil
{
    public partial class NetworkInterfaceView : ViewBase
    {
        #region Member Variables

        /// <summary>
        /// Mirrors the entry controls placed in panelNicPorts, so LoadSettings can remove and
        /// dispose them and Save can read their edited values.
        /// </summary>
        private List<NetworkInterfaceEntryControl> _nicPortEntryControls = new List<NetworkInterfaceEntryControl>();

        #endregion Member Variables

        #region Constructors

        public NetworkInterfaceView()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public override string TabTitle { get; } = "Network";
        public override long TabOrder { get; } = 2;

        #endregion Properties

        #region Event Handlers

         /// <summary>
         /// Reloads on every change to visible, so edits not saved before the view was hidden are
         /// replaced by fresh controls.
         /// </summary>
         protected override void OnVisibleChanged(EventArgs e)
         {
            base.OnVisibleChanged(e);
            if(this.Visible)
            {
                LoadSettings();
            }
        }

        private void LoadSettings()
        {
            try
            {
                // The port list is fetched before old controls are removed, so if this call throws
                // the existing entries stay on screen and only the message box appears.
                var networkPorts = NetworkPortHelper.GetNICPortListFromSystem();

                // Each control is removed from the panel before disposal, and the list is cleared
                // afterwards so it never holds disposed controls.
                foreach (var nicPortEntry in _nicPortEntryControls)
                {
                    panelNicPorts.Controls.Remove(nicPortEntry);
                    nicPortEntry.Dispose();
                }
                _nicPortEntryControls.Clear();

                foreach (var port in networkPorts)
                {
                    var controlEntry = new NetworkInterfaceEntryControl(port);
                    panelNicPorts.Controls.Add(controlEntry);
                    _nicPortEntryControls.Add(controlEntry);
                }

                SetNetworkPortVisibility();
            }
            catch(Exception)
            {
                MessageBox.Show("Could not load network ports.");
            }
        }

        public void SetNetworkPortVisibility()
        {
            foreach (var control in _nicPortEntryControls)
            {
                // A port is shown only when Ei11 is installed and its configuration has an
                // interface whose name equals the port's; e.g. system ports eth0 and eth1 with
                // only eth0 configured leaves eth1 created but hidden.
                if (ApplicationInfo.Ei11.IsInstalled && ApplicationInfo.Ei11.Configuration.NetworkInterfaces.Any(x => x.InterfaceName == control.NICPortEntry.InterfaceName))
                {
                    control.Visible = true;
                }
                else
                {
                    control.Visible = false;
                }
            }
        }

        /// <summary>
        /// Every visible, changed entry is attempted even after one fails; the result is false if
        /// any failed, and true when there is nothing to save.
        /// </summary>
        public override bool Save()
        {
            var isSuccess = true;
            if(_nicPortEntryControls.Count > 0 && _nicPortEntryControls.Any(x => x.ValueChanged && x.Visible))
            {
                foreach(var control in _nicPortEntryControls.Where(x => x.Visible && x.ValueChanged))
                {
                    var result = NetworkInterfaceView.UpdateNetworkPort(control.NICPortEntry.InterfaceName, control.IP, control.Netmask, control.Gateway, control.Ignore);
                    if (result != ConfigurationErrorCode.Success)
                    {
                        isSuccess = false;
                    }
                    else
                    {
                        // Only a successful update copies the edited values back into the port
                        // entry model; a failed one leaves the stored values as they were.
                        control.NICPortEntry.IP = control.IP;
                        control.NICPortEntry.Netmask = control.Netmask;
                        control.NICPortEntry.Gateway = control.Gateway;
                        control.NICPortEntry.Ignore = control.Ignore;
                    }
                }
            }
            return isSuccess;
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Checks run in order port name, IP, subnet mask, gateway, and the first failure decides
        /// the code; an empty or whitespace gateway skips validation.
        /// </summary>
        public static ConfigurationErrorCode UpdateNetworkPort(string portName, string ipAddress, string subnetMask, string gateway, bool ignore)
        {
            if (!NetworkPortHelper.ValidatePortName(portName))
            {
                return ConfigurationErrorCode.NetworkPortInvalid;
            }

            if (!Helper.ValidateIPAddress(ipAddress))
            {
                return ConfigurationErrorCode.NetworkIPAddressInvalid;
            }

            if (!Helper.ValidateIPAddress(subnetMask))
            {
                return ConfigurationErrorCode.NetworkSubnetMaskInvalid;
            }

            if (!string.IsNullOrWhiteSpace(gateway) && !Helper.ValidateIPAddress(gateway))
            {
                return ConfigurationErrorCode.NetworkGatewayInvalid;
            }

            try
            {
                // A name that passes validation but is absent from the Ei11 configuration still
                // yields NetworkPortInvalid.
                if (ApplicationInfo.Ei11.IsInstalled && ApplicationInfo.Ei11.Configuration.NetworkInterfaces.Any(x => x.InterfaceName == portName))
                {
                    var result = NetworkInterfaceView._UpdateNIC(portName, ipAddress, subnetMask, gateway, ignore);

                    // The configuration is changed and saved only after the adapter update
                    // succeeds, so a failed system change leaves stored settings untouched.
                    if (result == ConfigurationErrorCode.Success)
                    {
                        //update EI11 config
                        var nic = ApplicationInfo.Ei11.Configuration.NetworkInterfaces.Where(x => x.InterfaceName == portName).FirstOrDefault();
                        nic.IP = ipAddress;
                        nic.Netmask = subnetMask;
                        nic.Gateway = gateway;
                        nic.Ignore = ignore;

                        ApplicationInfo.Ei11.Configuration.Save();
                    }

                    return result;
                }

                //if we got here, the NIC port doesn't exist!
                return ConfigurationErrorCode.NetworkPortInvalid;
            }
            catch (Exception)
            {
                return ConfigurationErrorCode.ConfigurationFailed;
            }
        }

        public static ConfigurationErrorCode UpdateNetworkPortsFromCfg(string app)
        {
            try
            {
                // app is compared case-insensitively with Ei11's string form; any other name gives
                // AppNotSupported.
                if (String.Compare(app, ApplicationInfo.Ei11.ToString(), true) == 0)
                {
                    if (!ApplicationInfo.Ei11.IsInstalled)
                    {
                        return ConfigurationErrorCode.AppIsNotInstalled;
                    }

                    foreach (var port in ApplicationInfo.Ei11.Configuration.NetworkInterfaces)
                    {
                        // Stops at the first failing interface and returns its code; interfaces
                        // applied before it stay changed.
                        var result = NetworkInterfaceView._UpdateNIC(port.InterfaceName, port.IP, port.Netmask, port.Gateway, port.Ignore);
                        if (result != ConfigurationErrorCode.Success)
                        {
                            return result;
                        }
                    }

                    return ConfigurationErrorCode.Success;
                }

                return ConfigurationErrorCode.AppNotSupported;
            }
            catch (Exception)
            {
                return ConfigurationErrorCode.ConfigurationFailed;
            }
        }

        /// <summary>
        /// An ignored port counts as success without touching the adapter; AccessViolationException
        /// from SetNICPortIP becomes ElevationRequired, any other exception ConfigurationFailed.
        /// </summary>
        private static ConfigurationErrorCode _UpdateNIC(string portName, string ipAddress, string subnetMask, string gateway, bool ignore)
        {
            if (ignore)
            {
                return ConfigurationErrorCode.Success;
            }

            try
            {
                NetworkPortHelper.SetNICPortIP(portName, ipAddress, subnetMask, gateway);
                return ConfigurationErrorCode.Success;
            }
            catch (AccessViolationException)
            {
                return ConfigurationErrorCode.ElevationRequired;
            }
            catch (Exception)
            {
                return ConfigurationErrorCode.ConfigurationFailed;
            }
        }

        #endregion Methods

        private void Refresh_Click(object sender, EventArgs e)
        {
            // The finally block restores the default cursor even if clearing the cache throws;
            // LoadSettings handles its own failures.
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                CameraHelper.ClearCache();
                LoadSettings();
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }
    }
}
