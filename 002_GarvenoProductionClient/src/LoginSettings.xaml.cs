using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Edits the server list: servers are added, changed and removed on a copy, and OK puts the
    /// copy back into WebServerManage and saves it.
    /// </summary>
    public partial class LoginSettings : Window
    {
        public LoginSettings()
        {
            Servers = new ObservableCollection<WebServerAddress>(WebServerManage.Default.Servers.Select(s => new WebServerAddress
            {
                Name = s.Name,
                Url = s.Url,
                LastUserName = s.LastUserName,
                Description = s.Description
            }));
            InitializeComponent();
        }

        public ObservableCollection<WebServerAddress> Servers { get; }

        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Servers.Add(new WebServerAddress { Name = "Server", Url = "http://" });
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is WebServerAddress server)
                Servers.Remove(server);
        }

        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is WebServerAddress;
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A cell still in edit is written to its server only when the row's edit ends.
            ServerGrid.CommitEdit(DataGridEditingUnit.Row, true);
            if (Servers.Any(s => string.IsNullOrWhiteSpace(s.Name) || string.IsNullOrWhiteSpace(s.Url)))
            {
                MessageDialog.Error(this, "Please enter the name and the address of each server.");
                return;
            }
            foreach (var server in Servers.Where(s => !s.Url.EndsWith("/")))
                server.Url += "/";

            WebServerManage.Default.Servers.Clear();
            WebServerManage.Default.Servers.AddRange(Servers);
            try
            {
                WebServerManage.Default.Save();
            }
            catch (System.Exception ex)
            {
                MessageDialog.Exception(this, ex);
                return;
            }
            DialogResult = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
