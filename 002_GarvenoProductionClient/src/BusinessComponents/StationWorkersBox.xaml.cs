/*
 * A WPF user control that, on its first Loaded event, asks BusinessContent.Default to refresh
 * station workers for the bound ProductionUnit. IsWaiting blocks overlapping refreshes and is
 * cleared in finally, while any exception is shown in a message dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// StationWorkersBox.xaml 的交互逻辑
    /// </summary>
    public partial class StationWorkersBox : UserControl
    {
        public StationWorkersBox()
        {
            InitializeComponent();

            this.Loaded += StationWorkersBox_Loaded;
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag limits
        /// the refresh to the first load.
        /// </summary>
        private bool IsInited = false;
        private void StationWorkersBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsInited == false)
            {
                RefreshWorkers();

                IsInited = true;
            }
        }

        /// <summary>
        /// The method is async void, so callers cannot await it, and exceptions must be caught here
        /// because no caller receives them.
        /// </summary>
        private async void RefreshWorkers()
        {
            if (IsWaiting) return;
            try
            {
                IsWaiting = true;

                // If no unit is bound yet, nothing is refreshed and no later attempt is made.
                var unit = this.ProductionUnit;
                if (unit != null)
                {
                    await BusinessContent.Default.RefreshStationsWorkersAsync(unit);
                }
            }
            catch (Exception exp)
            {
                Client.MessageDialog.Exception(this, exp);
            }
            finally
            {
                IsWaiting = false;
            }

        }

        public static readonly DependencyProperty ProductionUnitProperty = DependencyProperty.Register("ProductionUnit", typeof(Models.ProductionUnit), typeof(StationWorkersBox));
        public Models.ProductionUnit ProductionUnit
        {
            get { return (Models.ProductionUnit)GetValue(ProductionUnitProperty); }
            set { SetValue(ProductionUnitProperty, value); }
        }

        /// <summary>
        /// AddOwner shares WaitingBox's existing property instead of registering a new one.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(StationWorkersBox));
        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }
    }
}
