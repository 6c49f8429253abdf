using RalveLix.ConfigurationUtil.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalveLix.ConfigurationUtil
{
    static class Program
    {
        /// <summary>
        /// RalveLix.ConfigurationUtil.exe: the main window; RalveLix.ConfigurationUtil.exe APP: applies the card settings
        /// saved for application APP, with no window, and exits with the ConfigurationErrorCode.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                return (int)NetworkInterfaceView.UpdateNetworkPortsFromCfg(args[0]);
            }
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
            return 0;
        }
    }

    /// <summary>
    /// Every view of the utility as a tab, in TabOrder, and a Save button that saves through them.
    /// </summary>
    public class MainForm : Form
    {
        private readonly List<ViewBase> _views = typeof(ViewBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ViewBase)))
            .Select(t => (ViewBase)Activator.CreateInstance(t)).OrderBy(v => v.TabOrder).ToList();
        private readonly Label _status = new Label { Name = "lblStatus", Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };

        public MainForm()
        {
            Text = "RalveLix Configuration Utility";
            ClientSize = new Size(580, 700);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (var view in _views)
            {
                var page = new TabPage(view.TabTitle);
                view.Dock = DockStyle.Fill;
                page.Controls.Add(view);
                tabs.TabPages.Add(page);
            }
            var save = new Button { Text = "Save", Dock = DockStyle.Bottom, Height = 30 };
            save.Click += (s, e) => Save();
            Controls.AddRange(new Control[] { tabs, save, _status });
        }

        /// <summary>
        /// Saves every view, then the configuration they edit, which alone holds the ports' instance numbers.
        /// </summary>
        public bool Save()
        {
            var failed = _views.Where(v => !v.Save()).Select(v => v.TabTitle).ToList();
            if (ApplicationInfo.Ei11.IsInstalled)
            {
                ApplicationInfo.Ei11.Configuration.Save();
            }
            _status.Text = failed.Count == 0 ? "Saved." : "Not saved: " + string.Join(", ", failed);
            return failed.Count == 0;
        }
    }
}
