using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// The program's state after start: the REST client of the chosen server, the production-line
    /// session, the employee, the server connection state and the popups shown over the main window.
    /// </summary>
    public class AppStatus : DependencyObject
    {
        public static readonly AppStatus Default = new AppStatus();

        public static readonly DependencyProperty ServerNameProperty = DependencyProperty.Register(nameof(ServerName), typeof(string), typeof(AppStatus));
        public static readonly DependencyProperty EmployeeProperty = DependencyProperty.Register(nameof(Employee), typeof(Employee), typeof(AppStatus));
        public static readonly DependencyProperty ConnectionStateProperty = DependencyProperty.Register(nameof(ConnectionState), typeof(ConnectionState), typeof(AppStatus));

        private readonly NamedPipeServer pipeServer = new NamedPipeServer();
        private readonly List<Popup> popups = new List<Popup>();

        private AppStatus() { }

        /// <summary>
        /// The client of the server logged in to; its base is the server's address.
        /// </summary>
        public RestClient Rest { get; private set; }

        /// <summary>
        /// The server's API address, ending in "api/".
        /// </summary>
        public string ServerUrl { get; private set; }

        public string ServerName
        {
            get => (string)GetValue(ServerNameProperty);
            set => SetValue(ServerNameProperty, value);
        }

        public SessionSummary LoginSession { get; private set; }

        public Employee Employee
        {
            get => (Employee)GetValue(EmployeeProperty);
            set => SetValue(EmployeeProperty, value);
        }

        /// <summary>
        /// The prefix of the barcode that the line was logged in with.
        /// </summary>
        public string LastBarcodePrefix { get; set; }

        public ConnectionState ConnectionState
        {
            get => (ConnectionState)GetValue(ConnectionStateProperty);
            private set => SetValue(ConnectionStateProperty, value);
        }

        /// <summary>
        /// Listens for the arguments that a second start of the program hands on, and brings the
        /// main window to the front when they come.
        /// </summary>
        public void Initialize()
        {
            pipeServer.NewMessageReceived += (s, e) => Dispatcher.BeginInvoke((Action)(() =>
            {
                var window = Application.Current?.MainWindow;
                if (window == null) return;
                if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
                window.Activate();
            }));
            pipeServer.Start(ClientProgram.Current.ApplicationName);
        }

        /// <summary>
        /// Checks the server's update API for a newer version of the program. A newer version is
        /// downloaded and its installer started (which ends the program) and false is returned;
        /// true means the program is up to date.
        /// </summary>
        public async Task<bool> TryCheckUpdateAsync(string apiUrl, Action<string> statusChanged, CancellationToken cancellationToken)
        {
            var update = new ClientUpdate(ClientProgram.Current.ApplicationName, ClientProgram.StartupPath, apiUrl)
            {
                StartupCommandLine = Environment.GetCommandLineArgs().FirstOrDefault()
            };
            update.StatusChanged += (s, e) => statusChanged?.Invoke(update.Status);

            if (!await update.CheckNewVersionAsync(cancellationToken))
                return true;

            statusChanged?.Invoke(Lang.Current.GetTextWithEllipsis("Downloading the new version"));
            if (await update.DownloadUploadFilesAsync(cancellationToken))
                update.StartUpdateInstall();
            return false;
        }

        /// <summary>
        /// Starts the production line on the server; on success the session and the server's
        /// client are kept, and the line's business data and the print templates are loaded.
        /// </summary>
        public async Task<bool> ProductionLineLoginAsync(string serverUrl, string productionLineCode, CancellationToken cancellationToken)
        {
            if (!serverUrl.EndsWith("/")) serverUrl += "/";
            var rest = new RestClient(serverUrl);
            var result = await ProductionUnitHelper.StartLineAsync(rest, productionLineCode, cancellationToken);
            if (result?.Session == null)
                return false;

            rest.Token = result.Session.Token;
            Rest = rest;
            ServerUrl = serverUrl + "api/";
            LoginSession = result.Session;
            await BusinessContent.Default.InitializeAsync(result.ProductionLine);
            await PrintHelper.Default.InitializeAsync();
            MessageHost.Default.ConfigureSignalR(rest, LoginSession.Token, CancellationToken.None).ContinueWith(t => Log.Default.Exception(t.Exception.GetBaseException(), "SignalR"), TaskContinuationOptions.OnlyOnFaulted);
            return true;
        }

        public void SetConnectionState(ConnectionState state)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => SetConnectionState(state)));
                return;
            }
            ConnectionState = state;
        }

        /// <summary>
        /// Shows the view in a popup over the main window, placed as the view's PopupView settings
        /// say; a view already shown is brought up again.
        /// </summary>
        public void ShowPopup(FrameworkElement view)
        {
            var popup = popups.FirstOrDefault(p => p.Child == view);
            if (popup == null)
            {
                // The popup allows transparency for its placement; a view without a background gets the window's.
                if (view is System.Windows.Controls.Control control && control.Background == null)
                    control.Background = SystemColors.WindowBrush;
                var target = Application.Current.MainWindow?.Content as UIElement;
                popup = new Popup
                {
                    Child = view,
                    PlacementTarget = target,
                    Placement = PlacementMode.Custom,
                    StaysOpen = PopupView.GetStaysOpen(view),
                    AllowsTransparency = true,
                };
                popup.CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
                {
                    var margin = PopupView.GetMargin(view);
                    var h = PopupView.GetHorizontalAlignment(view);
                    var v = PopupView.GetVerticalAlignment(view);
                    var x = h == HorizontalAlignment.Left ? margin.Left : h == HorizontalAlignment.Right ? targetSize.Width - popupSize.Width - margin.Right : (targetSize.Width - popupSize.Width) / 2;
                    var y = v == VerticalAlignment.Top ? margin.Top : v == VerticalAlignment.Bottom ? targetSize.Height - popupSize.Height - margin.Bottom : (targetSize.Height - popupSize.Height) / 2;
                    return new[] { new CustomPopupPlacement(new Point(x + offset.X, y + offset.Y), PopupPrimaryAxis.None) };
                };
                popup.Closed += (s, e) =>
                {
                    popups.Remove(popup);
                    popup.Child = null;
                };
                popups.Add(popup);
            }
            popup.IsOpen = true;
        }

        /// <summary>
        /// Closes the popup that holds the view (or the element inside it).
        /// </summary>
        public void ClosePopup(DependencyObject view)
        {
            var popup = popups.FirstOrDefault(p => p.Child == view) ?? UIHelper.TryFindAncestor<Popup>(view, true);
            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
