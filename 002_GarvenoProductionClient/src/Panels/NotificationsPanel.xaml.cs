/*
 * Shows stored notification messages a page at a time, filtered by a message level that persists
 * in the "MessageLevel_Filter" setting. The constructor fills the level options and restores the
 * saved filter. The first load runs on Loaded, and each later change of SelectedLevel saves the
 * filter and reloads page 0. Refresh, go-to-page and ClearAll all fetch through
 * MessagesDataTable.Default via LoadData. The waitingVersion counter lets only the newest load
 * update Messages and IsWaiting. Clearing removes every message, but only after the authorization
 * dialog is confirmed.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.LocalStorage;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// Interaction logic for NotificationsPanel.xaml
    /// </summary>
    public partial class NotificationsPanel
    {
        public static readonly DependencyProperty SelectedLevelProperty = DependencyProperty.Register(nameof(SelectedLevel), typeof(OptionItem), typeof(NotificationsPanel));
        public static readonly DependencyProperty SelectedMessageProperty = DependencyProperty.Register(nameof(SelectedMessage), typeof(Message), typeof(NotificationsPanel));
        /// <summary>
        /// AddOwner reuses WaitingBox's property identifier instead of registering a new one, so
        /// both types share one IsWaiting property.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(NotificationsPanel));

        /// <summary>
        /// Each LoadData call increments this counter. A load that finishes after a newer one has
        /// started sees a different value and discards its result.
        /// </summary>
        private int waitingVersion;

        public Message SelectedMessage
        {
            get { return (Message)GetValue(SelectedMessageProperty); }
            set { SetValue(SelectedMessageProperty, value); }
        }

        /// <summary>
        /// Pages hold 20 messages; LoadData passes this PageSize to GetPageAsync.
        /// </summary>
        public PageCollection<Message> Messages
        {
            get;
            private set;
        } = new PageCollection<Message>(20);

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public OptionItem SelectedLevel
        {
            get { return (OptionItem)GetValue(SelectedLevelProperty); }
            set { SetValue(SelectedLevelProperty, value); }
        }

        public List<OptionItem> Levels
        {
            get;
            private set;
        } = new List<OptionItem>();

        public NotificationsPanel()
        {
            InitializeComponent();

            Levels.Add(new OptionItem("All"));
            Levels.Add(new OptionItem("Information", MessageLevel.Information));
            Levels.Add(new OptionItem("Warning", MessageLevel.Warning));
            Levels.Add(new OptionItem("Error", MessageLevel.Error));
            Levels.Add(new OptionItem("Fatal Error", MessageLevel.FatalError));

            // If this changes SelectedLevel from null, OnPropertyChanged saves it and starts a
            // load inside the constructor, and the later Loaded load supersedes that one. If
            // nothing matches, SelectedLevel stays null and loads run without a level filter.
            this.SelectedLevel = Levels.FirstOrDefault(l => l.EqualsValue(
                StringHelper.GetEnumValue<MessageLevel>(Settings.Default.Get("MessageLevel_Filter"))));

            this.Loaded += NotificationsPanel_Loaded;
        }

        private void NotificationsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData(0);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedLevelProperty)
            {
                // Saves the level value as text, which the constructor reads back through
                // StringHelper.GetEnumValue.
                Settings.Default.Set("MessageLevel_Filter", SelectedLevel?.Value?.ToString());
                LoadData(0);
            }
        }

        /// <summary>
        /// A page change or filter change made mid-load starts a new load, and the earlier one
        /// drops its result.
        /// </summary>
        private async void LoadData(int pageIndex)
        {
            var version = ++this.waitingVersion;

            try
            {
                this.IsWaiting = true;
                MessageLevel? selectedLevel = null;
                // The pattern test turns a null Value, or one that is not a MessageLevel, into a
                // null selectedLevel for GetPageAsync.
                if ((this.SelectedLevel?.Value) is MessageLevel)
                {
                    selectedLevel = (MessageLevel)this.SelectedLevel?.Value;
                }
                var data = await MessagesDataTable.Default.GetPageAsync(selectedLevel, this.Messages.PageSize, pageIndex);
                // Example: load A starts as version 1, then the user changes the page and load B
                // becomes version 2. When A returns, 1 != 2, so A exits and only B fills Messages.
                if (version != this.waitingVersion)
                    return;

                // A null page leaves the current messages and selection unchanged.
                if (data != null)
                {
                    this.Messages.Assign(data);
                    this.SelectedMessage = this.Messages.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Only the newest load clears the busy flag, so an older load ending first cannot
                // hide the indicator while a newer one still runs.
                if (version == this.waitingVersion)
                    this.IsWaiting = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads the current page index rather than page 0.
            if (!this.IsWaiting)
                LoadData(this.Messages.PageIndex);
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled until the panel is loaded, because the first load starts in the Loaded
            // handler.
            e.CanExecute = this.IsLoaded && !this.IsWaiting;
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // There is no IsWaiting guard here; a page change during a load supersedes it through
            // waitingVersion.
            if (e.Parameter is Models.PaginationParameter parameter)
            {
                LoadData(parameter.PageIndex);
            }
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var authorizationDialog = new Dialogs.OperationAuthorizationDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Message = "Are you sure you want to clear all notifications?",
            };

            // ShowDialog returns bool?, and only an explicit true clears; cancelling or closing
            // the dialog does nothing.
            if (authorizationDialog.ShowDialog() == true)
            {
                ClearAll();
            }
        }

        /// <summary>
        /// Reloads page 0 after clearing, since the previous page no longer exists.
        /// </summary>
        private async void ClearAll()
        {
            try
            {
                await MessagesDataTable.Default.ClearAsync();
                // LoadData catches its own errors, so the catch below handles only ClearAsync
                // failures.
                LoadData(0);
            }
            catch (Exception ex)
            {
                Client.MessageDialog.Exception(this, ex);
            }
        }
    }
}
