// Stand-in for CleverSoftware.Framework: the licence (always unpaid here), the busy service and WmAppHelper.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace CleverSoftware.Framework.Services.License
{
    public static class LicenseInfo
    {
        /// <summary>True, unpaid; only a test's own call changes it.</summary>
        public static bool IsTrial { get; internal set; } = true;
    }
}

namespace CleverSoftware.Framework.Services
{
    public interface IBusyService
    {
        void ShowBusy(string text);
        void HideBusy();
    }

    /// <summary>Shows the busy text on the panel that it was given, and hides it.</summary>
    public class RootPanelBusyService : IBusyService
    {
        private readonly Panel panel;
        private readonly TextBlock busy = new TextBlock();

        public RootPanelBusyService(Panel panel) { this.panel = panel; }

        public void ShowBusy(string text)
        {
            busy.Text = text;
            if (!panel.Children.Contains(busy))
                panel.Children.Add(busy);
            Console.WriteLine("busy: " + text);
        }

        public void HideBusy()
        {
            panel.Children.Remove(busy);
            Console.WriteLine("busy: hidden");
        }
    }
}

namespace CleverSoftware.Framework.Utils
{
    public static class WmAppHelper
    {
        /// <summary>The version in the app's manifest.</summary>
        public static string GetVersion() => XDocument.Load(PhoneHost.ManifestPath).Descendants("App").First().Attribute("Version").Value;
    }
}
