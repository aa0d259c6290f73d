/*
 * Shows a borderless login window that restores the last server and production-line name from
 * settings, and logs in either on the Login command or on a scanned barcode. Login_Executed checks
 * the input, saves the choice, runs an optional update check and then the line login. Both steps
 * share one CancellationTokenSource with the waiting overlay, so the user can cancel after
 * confirming. The IsLogging flag keeps a second login from starting while one is awaiting, and
 * scans that arrive off the UI thread are moved onto it before they touch the window. Any
 * exception during login ends up as translated text in ErrorMessage.
 */
using NAudio.MediaFoundation;
using Garveno.Client;
using Garveno.ProductionClient;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Interaction logic for LoginBox.xaml
    /// </summary>
    public partial class LoginBox : Window
    {
        public LoginBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only between the checks in Login_Executed and its finally block; a repeated Login
        /// command or scan during that time returns without doing anything.
        /// </summary>
        bool IsLogging;

        public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register("UserName", typeof(string), typeof(LoginBox));
        /// <summary>
        /// 获取或者设置用户名
        /// </summary>
        public string UserName { get => (string)GetValue(UserNameProperty); set => SetValue(UserNameProperty, value); }

        /// <summary>
        /// 获取或者设置错误消息
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(LoginBox));
        public string ErrorMessage { get => (string)this.GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value); }

        public static readonly DependencyProperty SelectedServerProperty = DependencyProperty.Register("SelectedServer", typeof(WebServerAddress), typeof(LoginBox));

        public WebServerAddress SelectedServer { get => (WebServerAddress)GetValue(SelectedServerProperty); set => SetValue(SelectedServerProperty, value); }

        /// <summary>
        /// Registers BarcodeInput as the barcode handler, then picks the server whose Url matches
        /// the saved ServerUrl ignoring case, falling back to the first listed server;
        /// SelectedServer stays null only if the list is empty, which Login_Executed reports as no
        /// valid server.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            BarcodeHelper.RegisterBarcodeMonitor(BarcodeInput, false);

            var url = Settings.Default.Get<string>("ServerUrl");
            SelectedServer = WebServerManage.Default.Servers.FirstOrDefault(sv => string.Equals(sv.Url, url, StringComparison.OrdinalIgnoreCase));
            if (SelectedServer == null)
            {
                SelectedServer = WebServerManage.Default.Servers.FirstOrDefault();
            }


            UserName = Settings.Default.Get<string>("ProductionLineCode");
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
        void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The server and name checks run before the IsLogging check, so a missing value is
        /// reported even while a login is running.
        /// </summary>
        async void Login_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ErrorMessage = null;

            var serverUrl = this.SelectedServer?.Url;
            var serverName = this.SelectedServer?.Name;
            if (string.IsNullOrEmpty(serverUrl))
            {
                MessageDialog.Error("Please select a valid server.");
                return;
            }

            if (string.IsNullOrEmpty(this.UserName))
            {
                this.ErrorMessage = Lang.Current.GetText("Please enter the production line name.");
                return;
            }

            if (IsLogging) return;
            IsLogging = true;

            try
            {
                // Settings are saved before any network call, so the chosen server and line name
                // persist even if the update check or login fails.
                Settings.Default.Set("ServerUrl", serverUrl);
                Settings.Default.Set("ProductionLineCode", this.UserName);
                Settings.Default.Save();


                var cts = new CancellationTokenSource();
                var waiting = UIHelper.ShowWaiting(this, Lang.Current.GetTextWithEllipsis("Check Update"), "LoginWaiting", (_sender, _e) =>
                {
                    CancelLogin(cts);
                });

                // Passing --disable-auto-update in any letter case skips the update check and goes
                // straight to login.
                var disableAutoUpdate = Environment.GetCommandLineArgs().Any(ag => string.Equals(ag, "--disable-auto-update", StringComparison.OrdinalIgnoreCase));
                if (!disableAutoUpdate)
                {
                    var apiUrl = Path.Combine(serverUrl, "api/core/");
                    var upToDate = await AppStatus.Default.TryCheckUpdateAsync(apiUrl, status =>
                     {
                         waiting.SetMessage(status);
                     }, cts.Token);

                    // Throwing here sends a false result through the catch block, so its message
                    // appears in ErrorMessage like any other failure.
                    if (!upToDate)
                    {
                        throw new Exception("There is a new version that needs to be updated.");
                    }

                }

                waiting.Message = Lang.Current.GetTextWithEllipsis("Is Logging");

                var isOk = await AppStatus.Default.ProductionLineLoginAsync(serverUrl, this.UserName, cts.Token);
                // A false result leaves the window open with no message set here; only exceptions
                // fill ErrorMessage. On success the server name falls back to the URL, and
                // DialogResult true tells the ShowDialog caller that login succeeded.
                if (isOk)
                {
                    AppStatus.Default.ServerName = serverName ?? serverUrl;
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // If GetText returns null the error text is cleared rather than left over from an
                // earlier attempt.
                this.ErrorMessage = Lang.Current.GetText(ex.Message)?.Trim();
            }
            finally
            {
                // Runs on every path, including after Close on success, so the overlay is always
                // removed and a new login can start.
                IsLogging = false;
                UIHelper.HideWaiting(this, "LoginWaiting");
            }
        }

        /// <summary>
        /// Cancellation happens only when the user confirms; otherwise the running step continues.
        /// </summary>
        void CancelLogin(CancellationTokenSource cts)
        {
            MessageDialog.ConfirmToDo(this, "Are you sure cancel login?", () =>
            {
                cts.Cancel();
            });
        }

        /// <summary>
        /// Returns true when the scan was used as a line name. Called off the UI thread, it runs
        /// itself synchronously on the dispatcher at Background priority and returns that result;
        /// otherwise, or when the window isn't loaded and visible, it returns false.
        /// </summary>
        bool BarcodeInput(string barcode)
        {
            if (!Dispatcher.CheckAccess())
            {
                var result = Dispatcher.Invoke(new Func<string, bool>(BarcodeInput), System.Windows.Threading.DispatcherPriority.Background, barcode);
                if (result is bool) return (bool)result;
            }
            else
            {
                if (IsLoaded && IsVisible)
                {
                    // Example: a parsed name "A?1" becomes "A1" plus the suffix character, while a
                    // name already ending in it is kept as is; login then starts at once with null
                    // event args.
                    var name = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out var prefix);
                    name = name.Replace("?", "");
                    if (!name.EndsWith("线"))
                    {
                        name += "线";
                    }

                    this.UserName = name;
                    AppStatus.Default.LastBarcodePrefix = prefix;
                    Login_Executed(this, null);
                    return true;
                }
            }

            return false;
        }

        void Settings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var settingsWindow = new LoginSettings();
            settingsWindow.Owner = this;
            settingsWindow.ShowInTaskbar = false;
            settingsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The URL is captured before the dialog because Refresh rebuilds the server list
            // afterwards; if no refreshed server matches it, SelectedServer becomes null.
            var url = this.SelectedServer?.Url ?? Settings.Default.Get<string>("ServerUrl");
            settingsWindow.ShowDialog();
            WebServerManage.Default.Refresh();
            this.SelectedServer = WebServerManage.Default.Servers.FirstOrDefault(sv => string.Equals(sv.Url, url, StringComparison.OrdinalIgnoreCase));
        }



    }
}
