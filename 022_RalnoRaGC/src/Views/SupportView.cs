using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The support report of the back office (behind the support password), as the POS makes it
    /// (SupportUtil): the message typed in and the program's logs, packed into
    /// support-yyyyMMddHHmmss.zip in the installation's support folder (../../support), whose path
    /// is then shown. The support service the report goes to is not in the tree.
    /// </summary>
    public class SupportView : DevExpress.Xpf.Core.DXWindow
    {
        private readonly TextBox _message = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public SupportView()
        {
            Title = "Support";
            Width = 480;
            Height = 320;
            Owner = Application.Current?.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var create = new Button { Content = "Create report", MinWidth = 100, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            create.Click += (sender, e) => CreateReport();
            var panel = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(create, Dock.Bottom);
            panel.Children.Add(create);
            panel.Children.Add(_message);
            Content = panel;
        }

        private void CreateReport()
        {
            try
            {
                string folder = Directory.CreateDirectory(Path.GetFullPath(Path.Combine("..", "..", "support"))).FullName;
                string file = Path.Combine(folder, $"support-{DateTime.Now:yyyyMMddHHmmss}.zip");
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("message.txt", _message.Text ?? string.Empty);
                    if (Directory.Exists(Constant.PathLog))
                        zip.AddDirectory(Constant.PathLog, "log");
                    zip.Save(file);
                }
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Title, file);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, ex.Message);
            }
        }
    }
}
