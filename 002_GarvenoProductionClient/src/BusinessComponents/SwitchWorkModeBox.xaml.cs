/*
 * Offers every ClientWorkMode value as a choice and holds the chosen one in CurrentWorkMode, which
 * defaults to WorkStationProduction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// SwitchWorkModeBox.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchWorkModeBox : UserControl
    {
        public SwitchWorkModeBox()
        {
            InitializeComponent();
            // Filled once at construction; Enum.GetValues returns the values ordered by their
            // underlying numbers, and that is the order the choices are listed in.
            this.WorkModes = Enum.GetValues(typeof(ClientWorkMode))
                .OfType<ClientWorkMode>()
                .ToList();
            this.CurrentWorkMode = (ClientWorkMode)Settings.Default.GetInt("ClientWorkMode", (int)ClientWorkMode.WorkStationProduction);
        }

        /// <summary>
        /// 当前工作模式
        /// </summary>
        public static readonly DependencyProperty CurrentWorkModeProperty = DependencyProperty.Register(
            "CurrentWorkMode",
            typeof(ClientWorkMode),
            typeof(SwitchWorkModeBox),
            new PropertyMetadata(ClientWorkMode.WorkStationProduction));

        public ClientWorkMode CurrentWorkMode
        {
            get { return (ClientWorkMode)this.GetValue(CurrentWorkModeProperty); }
            set { this.SetValue(CurrentWorkModeProperty, value); }
        }

        /// <summary>
        /// Has no setter and raises no change notification, so the list is fixed for the control's
        /// lifetime.
        /// </summary>
        public List<ClientWorkMode> WorkModes { get; }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Settings.Default.Set("ClientWorkMode", (int)this.CurrentWorkMode);
            AppStatus.Default.ClosePopup(this);
        }
    }
}
