/*
 * Collects inspection measurements for each piece of equipment on the current production line
 * against the inspection configs of the bound WorkCard. When the window loads it fetches the
 * material group and configs, and then builds one EquipmentEpiLog per non-scanner tool, each
 * holding its own EpiLogItem row per config. Barcode scans either set the inspector, when the code
 * matches the employee-number pattern, or switch the current equipment, but only after the
 * previous equipment's rows pass CommitEquipment. Submit commits the current equipment, requires
 * an inspector, and sends every fully filled row. Closing is refused until AllowFormClose is set,
 * so WorkCard must be assigned before the window loads.
 */
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.ProductionClient.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Garveno.Client;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// Interaction logic for CollectEpiDialog.xaml
    /// </summary>
    public partial class CollectEpiDialog : Window
    {
        /// <summary>
        /// Shares WaitingBox's property through AddOwner, so the dialog exposes the same dependency
        /// property identity; LoadEpiConfigs also reads it as a guard against running twice at
        /// once.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(CollectEpiDialog));

        public static readonly DependencyProperty CurrentEquipmentProperty = DependencyProperty.Register("CurrentEquipment", typeof(EquipmentEpiLog), typeof(CollectEpiDialog));

        public static readonly DependencyProperty InspectorProperty = DependencyProperty.Register("Inspector", typeof(Models.Employee), typeof(CollectEpiDialog));

        public static readonly DependencyProperty FocusedTextBoxProperty = DependencyProperty.Register("FocusedTextBox", typeof(TextBox), typeof(CollectEpiDialog));

        public static readonly DependencyProperty MaterialGroupProperty = DependencyProperty.Register("MaterialGroup", typeof(Models.MaterialGroup), typeof(CollectEpiDialog));

        public static readonly DependencyProperty SelectedEpiLogItemProperty = DependencyProperty.Register("SelectedEpiLogItem", typeof(EpiLogItem), typeof(CollectEpiDialog));

        public static readonly DependencyProperty IsSubmittingProperty = DependencyProperty.Register("IsSubmitting", typeof(bool), typeof(CollectEpiDialog));

        public static readonly DependencyProperty WorkCardProperty = DependencyProperty.Register(nameof(WorkCard), typeof(Models.WorkCard), typeof(CollectEpiDialog));

        /// <summary>
        /// Defaults to Midway until the user picks another entry from InspectionTypes.
        /// </summary>
        public static readonly DependencyProperty InspectionTypeProperty = DependencyProperty.Register(nameof(InspectionType), typeof(MaterialGroupEpiLogType), typeof(CollectEpiDialog), new PropertyMetadata(MaterialGroupEpiLogType.Midway));

        /// <summary>
        /// The fixed set of choices offered for InspectionType.
        /// </summary>
        public List<MaterialGroupEpiLogType> InspectionTypes { get; } = new List<MaterialGroupEpiLogType>() { MaterialGroupEpiLogType.FirstPiece, MaterialGroupEpiLogType.Midway, MaterialGroupEpiLogType.LastPiece };

        public CollectEpiDialog()
        {
            InitializeComponent();

            // Loaded registers the barcode monitor and Unloaded removes it, so scans reach this
            // dialog only while it is in the visual tree.
            Loaded += CollectEpiDialog_Loaded;
            Unloaded += CollectEpiDialog_Unloaded;
        }

        /// <summary>
        /// Filled by LoadEpiConfigs; each config becomes one row on every equipment, and an empty
        /// list both allows free closing and makes Submit do nothing.
        /// </summary>
        public ObservableCollection<Models.MaterialGroupEpiConfig> EpiConfigs { get; } = new ObservableCollection<Models.MaterialGroupEpiConfig>();

        /// <summary>
        /// Built by LoadEpiConfigs; OnBarcodeInput looks up scanned tool codes here and Submit
        /// flattens it into the records it sends.
        /// </summary>
        public ObservableCollection<EquipmentEpiLog> Equipments { get; } = new ObservableCollection<EquipmentEpiLog>();

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { this.SetValue(IsWaitingProperty, value); }
        }

        public MaterialGroup MaterialGroup
        {
            get { return (MaterialGroup)GetValue(MaterialGroupProperty); }
            set { this.SetValue(MaterialGroupProperty, value); }
        }

        public EquipmentEpiLog CurrentEquipment
        {
            get { return (EquipmentEpiLog)GetValue(CurrentEquipmentProperty); }
            set { this.SetValue(CurrentEquipmentProperty, value); }
        }

        public Models.Employee Inspector
        {
            get { return (Models.Employee)GetValue(InspectorProperty); }
            set { this.SetValue(InspectorProperty, value); }
        }

        /// <summary>
        /// Updated by OnElementGotFocus; it becomes null whenever focus moves to an element that is
        /// not a TextBox.
        /// </summary>
        public TextBox FocusedTextBox
        {
            get { return (TextBox)GetValue(FocusedTextBoxProperty); }
            set { this.SetValue(FocusedTextBoxProperty, value); }
        }

        /// <summary>
        /// Set to an equipment's first row when that equipment is scanned, and to the failing row
        /// when validation throws, so the view can point at it.
        /// </summary>
        public EpiLogItem SelectedEpiLogItem
        {
            get { return (EpiLogItem)GetValue(SelectedEpiLogItemProperty); }
            set { this.SetValue(SelectedEpiLogItemProperty, value); }
        }

        public bool IsSubmitting
        {
            get { return (bool)GetValue(IsSubmittingProperty); }
            set { this.SetValue(IsSubmittingProperty, value); }
        }

        public WorkCard WorkCard
        {
            get { return (Models.WorkCard)GetValue(WorkCardProperty); }
            set { SetValue(WorkCardProperty, value); }
        }

        public MaterialGroupEpiLogType InspectionType
        {
            get { return (MaterialGroupEpiLogType)GetValue(InspectionTypeProperty); }
            set { SetValue(InspectionTypeProperty, value); }
        }
        private void CollectEpiDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadEpiConfigs is async void and returns at its first await, so the barcode monitor
            // is registered before Equipments is filled; a tool scan arriving in that gap matches
            // nothing.
            LoadEpiConfigs();
            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput);
            // The handler is attached to the window and receives GotFocus as it routes up from any
            // descendant.
            FocusManager.AddGotFocusHandler(this, OnElementGotFocus);
        }

        /// <summary>
        /// Set in three places only: when there are no configs, after a successful submit, and
        /// after an authorized force close.
        /// </summary>
        bool AllowFormClose;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Every close attempt, including the one caused by setting DialogResult, is cancelled
            // with an error message until AllowFormClose is true.
            if (!AllowFormClose)
            {
                e.Cancel = true;
                MessageDialog.Error(this, "Please fill out the form.");
            }
        }

        private async void LoadEpiConfigs()
        {
            // Re-entry guard: a second call while the first is still awaiting returns at once.
            if (IsWaiting)
            {
                return;
            }

            try
            {
                IsWaiting = true;

                EpiConfigs.Clear();
                Equipments.Clear();

                var workCard = this.WorkCard;
                // With no WorkCard, EpiConfigs stays empty, and the check below then lets the
                // dialog close.
                if (workCard != null)
                {
                    this.MaterialGroup = await MaterialHelper.GetMaterialGroupAsync(workCard.MaterialId);

                    var configs = await ProductionHelper.GetEpiConfigsAsync(workCard.ProductionOrderId);
                    if (configs != null)
                    {
                        EpiConfigs.Clear();
                        EpiConfigs.AddRange(configs);
                    }
                }

                // Nothing to inspect, so closing is allowed and Equipments stays empty.
                if (!EpiConfigs.Any())
                {
                    AllowFormClose = true;
                    return;
                }

                var line = BusinessContent.Default.ProductionLine;
                // Without a production line, Equipments stays empty while AllowFormClose stays
                // false; only a force close can then leave the dialog.
                if (line != null)
                {
                    var eqs = await ProductionUnitHelper.GetProductionUnitToolsAsync(line.Id, null, true);
                    if (eqs != null)
                    {
                        Equipments.Clear();
                        // Each tool receives a fresh list of rows, so values entered for one tool
                        // never show on another; for example, 3 tools and 2 configs give 6
                        // independent rows.
                        Equipments.AddRange(eqs
                            .Where(eq => eq.ToolType != Constants.ScannerToolType)
                            .Select(eq => new EquipmentEpiLog()
                            {
                                Id = eq.ToolId,
                                Code = eq.ToolCode,
                                Name = eq.ToolName,
                                Type = eq.ToolType,
                                Items = EpiConfigs.Select(cg => new EpiLogItem()
                                {
                                    ConfigId = cg.Id,
                                    InspectionName = cg.InspectionName,
                                    InspectionItem = cg.InspectionItem,
                                    MinimumValue = cg.MinimumValue,
                                    MaximumValue = cg.MaximumValue
                                }).ToList()
                            }));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed load is reported, and whatever was loaded before the failure stays in
                // place.
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsWaiting = false;
            }
        }

        private void CollectEpiDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }

        /// <summary>
        /// Returns true when the scan was consumed by this dialog. The employee pattern is tested
        /// first, so a code that also equals a tool code selects an inspector.
        /// </summary>
        private bool OnBarcodeInput(string barcode)
        {
            string prefix;
            var code = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out prefix);
            if (code != null)
            {
                if (BusinessContent.Default.EmployeeNumberCodeRegex.IsMatch(code))
                {
                    ScanInspector(code);
                    return true;
                }

                // Tool codes are matched without regard to case.
                var equipment = Equipments.FirstOrDefault(eq => string.Equals(eq.Code, code, StringComparison.OrdinalIgnoreCase));
                if (equipment != null)
                {
                    // Switching is allowed only if the current equipment's rows validate; on
                    // failure the current equipment stays selected, but the scan still counts as
                    // handled.
                    if (CurrentEquipment == null || CommitEquipment(CurrentEquipment))
                    {
                        CurrentEquipment = equipment;
                        SelectedEpiLogItem = equipment.Items.FirstOrDefault();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Validates every row of the equipment through CommitRow. It stops at the first row that
        /// throws, selects it, shows the error and returns false; otherwise it returns true even
        /// when no row holds any value, so an untouched equipment can be left.
        /// </summary>
        private bool CommitEquipment(EquipmentEpiLog equipment)
        {
            if (equipment == null)
            {
                return false;
            }

            int committedRows = 0;
            foreach (var item in equipment.Items)
            {
                try
                {
                    if (CommitRow(item))
                    {
                        committedRows++;
                    }
                }
                catch (Exception ex)
                {
                    SelectedEpiLogItem = item;
                    MessageDialog.Exception(this, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses Text1 to Text3 into Value1 to Value3. An empty text gives null; a number must lie
        /// within MinimumValue..MaximumValue inclusive, and its text is rewritten in G29 form. A
        /// row is accepted either with all three values or with none, and the method returns true
        /// only in the first case. For example, with bounds 1 and 2, "1.50" becomes Value1 1.5 and
        /// text "1.5", while "2.5" throws an out-of-range error.
        /// </summary>
        private bool CommitRow(EpiLogItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            bool hasValue = false;

            if (!string.IsNullOrEmpty(item.Text1))
            {
                // double.TryParse uses the current culture, so the decimal separator follows the
                // machine's settings.
                if (!double.TryParse(item.Text1, out var itemValue1))
                {
                    throw new Exception("The value entered is invalid.");
                }
                if (itemValue1 < item.MinimumValue || itemValue1 > item.MaximumValue)
                {
                    throw new Exception("The entered value is out of range.");
                }
                // Fields are updated in order, so if Text2 later throws, Value1 and Text1 already
                // hold their new parsed values.
                item.Value1 = itemValue1;
                item.Text1 = itemValue1.ToString("G29");
            }
            else
            {
                item.Value1 = null;
            }

            if (!string.IsNullOrEmpty(item.Text2))
            {
                if (!double.TryParse(item.Text2, out var itemValue2))
                {
                    throw new Exception("The value entered is invalid.");
                }
                if (itemValue2 < item.MinimumValue || itemValue2 > item.MaximumValue)
                {
                    throw new Exception("The entered value is out of range.");
                }
                item.Value2 = itemValue2;
                item.Text2 = itemValue2.ToString("G29");
            }
            else
            {
                item.Value2 = null;
            }

            if (!string.IsNullOrEmpty(item.Text3))
            {
                if (!double.TryParse(item.Text3, out var itemValue3))
                {
                    throw new Exception("The value entered is invalid.");
                }
                if (itemValue3 < item.MinimumValue || itemValue3 > item.MaximumValue)
                {
                    throw new Exception("The entered value is out of range.");
                }
                item.Value3 = itemValue3;
                item.Text3 = itemValue3.ToString("G29");
            }
            else
            {
                item.Value3 = null;
            }

            // Example: Text1 "1.5" with Text2 and Text3 empty leaves Value2 null, so the row is
            // selected and the method throws.
            if (item.Value1 != null || item.Value2 != null || item.Value3 != null)
            {
                if (item.Value1 != null && item.Value2 != null && item.Value3 != null)
                {
                    hasValue = true;
                }
                else
                {
                    SelectedEpiLogItem = item;
                    throw new Exception("Please enter complete data.");
                }
            }

            return hasValue;
        }

        /// <summary>
        /// Looks up the scanned employee number; an unknown number (null result) leaves the current
        /// inspector unchanged, and lookup errors show as a toast instead of a modal dialog.
        /// </summary>
        private async void ScanInspector(string code)
        {
            try
            {
                var user = await EmployeeHelper.GetEmployeeAsync(code);
                if (user != null)
                {
                    this.Inspector = user;
                }
            }
            catch (Exception ex)
            {
                Toast.Default.Exception(ex);
            }
        }

        private void OnElementGotFocus(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element that actually received focus, not the window that
            // handles the routed event.
            FocusedTextBox = e.OriginalSource as TextBox;
        }

        private async void Submit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Commits the equipment still being edited so that its latest texts become values;
            // equipment left earlier was already committed when the next one was scanned.
            if (CurrentEquipment != null)
            {
                if(!CommitEquipment(CurrentEquipment))
                {
                    return;
                }
            }

            // The inspector's Id is stamped on every record, so submission cannot go ahead without
            // one.
            if(this.Inspector == null)
            {
                MessageDialog.Error(this, "Please scan the inspector badge.");
                return;
            }

            // When there are no configs, no production line or no WorkCard, the command silently
            // does nothing.
            if (EpiConfigs.Any())
            {
                var line = BusinessContent.Default.ProductionLine;
                if (line != null)
                {
                    var workCard = this.WorkCard;
                    if (workCard != null)
                    {
                        // Flattens the rows of all equipment, keeps only rows holding all three
                        // values, and stamps each with the line, work card, inspection type,
                        // inspector and local time. For example, 2 tools with 2 configs each and
                        // one filled row produce one record.
                        var items = Equipments.SelectMany(equipment => equipment.Items, (equipment, item) => new { equipment, item }).Where(pair => pair.item.Value1 != null && pair.item.Value2 != null && pair.item.Value3 != null).Select(pair => new MaterialGroupEpiLog()
                        {
                            ConfigId = pair.item.ConfigId,
                            EquipmentId = pair.equipment.Id,
                            ProductionUnitId = line.Id,
                            ProductionOrderId = workCard.ProductionOrderId,
                            MaterialId = workCard.MaterialId,
                            Type = this.InspectionType,
                            OperatorId = this.Inspector.Id,
                            OperationTime = DateTime.Now,
                            Value1 = pair.item.Value1.Value,
                            Value2 = pair.item.Value2.Value,
                            Value3 = pair.item.Value3.Value

                        }).ToList();

                        if (items.Any())
                        {
                            try
                            {
                                this.IsSubmitting = true;

                                await ProductionHelper.SubmitEpiAsync(items);

                                // Must be set before DialogResult, because the close that setting
                                // DialogResult starts would otherwise be cancelled by OnClosing.
                                AllowFormClose = true;

                                DialogResult = true;
                                Close();
                            }
                            catch (Exception ex)
                            {
                                // On failure the dialog stays open with its entered data, and the
                                // finally block clears IsSubmitting.
                                MessageDialog.Exception(this, ex);
                                return;
                            }
                            finally
                            {
                                this.IsSubmitting = false;
                            }
                        }
                        else
                        {
                            MessageDialog.Error(this, "There are no items to submit.");
                        }
                    }
                }
            }
        }

        private void ForceClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing without submitting requires the authorization dialog to return true; a false
            // or null result keeps the form open.
            bool? result = new OperationAuthorizationDialog()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Message = "Are you sure you want to close this operation?"
            }.ShowDialog();

            if (result == true)
            {
                AllowFormClose = true;
                // DialogResult false tells the caller that nothing was submitted.
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// An equipment extended with its own inspection rows, one per config.
        /// </summary>
        public class EquipmentEpiLog : Models.Equipment
        {
            public List<EpiLogItem> Items { get; set; }
        }

        /// <summary>
        /// One inspection row. Text1 to Text3 carry the user's input with change notification,
        /// Value1 to Value3 are written only by CommitRow, and the inclusive bounds are copied from
        /// the config.
        /// </summary>
        public class EpiLogItem : INotifyPropertyChanged
        {
            public int ConfigId { get; set; }

            public string InspectionName { get; set; }

            public string InspectionItem { get; set; }

            string _Text1;
            public string Text1
            {
                get { return _Text1; }
                set
                {
                    if (_Text1 != value)
                    {
                        _Text1 = value;
                        OnPropertyChanged(nameof(Text1));
                    }
                }
            }

            string _Text2;
            public string Text2
            {
                get { return _Text2; }
                set
                {
                    if (_Text2 != value)
                    {
                        _Text2 = value;
                        OnPropertyChanged(nameof(Text2));
                    }
                }
            }

            string _Text3;
            public string Text3
            {
                get { return _Text3; }
                set
                {
                    if(_Text3 != value)
                    {
                        _Text3 = value;
                        OnPropertyChanged(nameof(Text3));
                    }
                }
            }

            /// <summary>
            /// These properties raise no change notification; the view sees committed results
            /// through the rewritten texts.
            /// </summary>
            public double? Value1 { get; set; }

            public double? Value2 { get; set; }

            public double? Value3 { get; set; }

            public double MinimumValue { get; set; }

            public double MaximumValue { get; set; }

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
