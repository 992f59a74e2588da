using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace CyneRen
{
    /// <summary>
    /// Shows the licence texts before installation and, once the user accepts them, hands the
    /// install over to this exe's silent update.
    /// </summary>
    public class MainWindow : Window
    {
        public MainWindow()
        {
            Title = "ALRIREN Finance Control Pro";
            Width = 800;
            Height = 600;

            var tabs = new TabControl();
            tabs.Items.Add(LicenseTab("Deutsch", InstallerLicenseTexts.German));
            tabs.Items.Add(LicenseTab("English", InstallerLicenseTexts.English));

            var accept = new CheckBox
            {
                Content = "Ich habe die Lizenzvereinbarung gelesen und akzeptiere sie.",
                Margin = new Thickness(0, 8, 0, 8)
            };
            var install = new Button
            {
                Content = "Installieren",
                IsEnabled = false,
                HorizontalAlignment = HorizontalAlignment.Right,
                Padding = new Thickness(16, 4, 16, 4)
            };
            accept.Checked += (sender, e) => install.IsEnabled = true;
            accept.Unchecked += (sender, e) => install.IsEnabled = false;
            install.Click += (sender, e) =>
            {
                // The new process waits for this one to end before it installs, so this window
                // closes right after starting it. The returned Process is not kept.
                Process.Start(Environment.ProcessPath,
                    "--silent-update --parent-pid " + Environment.ProcessId);
                Close();
            };

            var layout = new DockPanel { Margin = new Thickness(12) };
            DockPanel.SetDock(install, Dock.Bottom);
            DockPanel.SetDock(accept, Dock.Bottom);
            layout.Children.Add(install);
            layout.Children.Add(accept);
            layout.Children.Add(tabs);
            Content = layout;
        }

        private static TabItem LicenseTab(string header, string text) => new TabItem
        {
            Header = header,
            Content = new TextBox
            {
                Text = text,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            }
        };
    }
}
