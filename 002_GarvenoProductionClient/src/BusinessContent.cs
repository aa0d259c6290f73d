/*
 * The shared business state of the logged-in production line: the line and its stations, their
 * active work cards, workers, tools, check rules and material summaries, the current work shift,
 * the code rules that classify scanned codes, the scrap types and the abnormal state. Views read
 * it through Default; work reports go through Remote/WorkReportHelper from here. Scans whose
 * prefix names a station's tool are handled here as well: an employee number signs the worker on
 * or off, a product tracking number reports a piece, a material tracking number reports by JIT
 * and a box tag feeds the box to the station.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Garveno.Client;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.ProductionClient.Utility;

namespace Garveno.ProductionClient
{
    public class BusinessContent : DependencyObject
    {
        private const string EmployeeNumberCode = "EmployeeNumber";
        private const string ProductTrackingNumberCode = "ProductTrackingNumber";
        private const string MaterialTrackingNumberCode = "MaterialTrackingNumber";
        private const string BoxTagCode = "BoxTag";

        public static readonly BusinessContent Default = new BusinessContent();

        public static readonly DependencyProperty ProductionLineProperty = DependencyProperty.Register("ProductionLine", typeof(ProductionUnit), typeof(BusinessContent));
        public static readonly DependencyProperty CurrentWorkCardProperty = DependencyProperty.Register("CurrentWorkCard", typeof(WorkCard), typeof(BusinessContent));
        public static readonly DependencyProperty WorkShiftProperty = DependencyProperty.Register("WorkShift", typeof(WorkShift), typeof(BusinessContent));
        public static readonly DependencyProperty IsInAbnormalStateProperty = DependencyProperty.Register("IsInAbnormalState", typeof(bool), typeof(BusinessContent));

        private List<KeyValuePair<string, Regex>> codeRules = new List<KeyValuePair<string, Regex>>();

        private BusinessContent()
        {
        }

        public ProductionUnit ProductionLine
        {
            get { return (ProductionUnit)GetValue(ProductionLineProperty); }
            set { SetValue(ProductionLineProperty, value); }
        }

        /// <summary>The current work card of the line.</summary>
        public WorkCard CurrentWorkCard
        {
            get { return (WorkCard)GetValue(CurrentWorkCardProperty); }
            set { SetValue(CurrentWorkCardProperty, value); }
        }

        public WorkShift WorkShift
        {
            get { return (WorkShift)GetValue(WorkShiftProperty); }
            set { SetValue(WorkShiftProperty, value); }
        }

        public bool IsInAbnormalState
        {
            get { return (bool)GetValue(IsInAbnormalStateProperty); }
            set { SetValue(IsInAbnormalStateProperty, value); }
        }

        public ObservableCollection<ProductionUnit> ProductionStations { get; } = new ObservableCollection<ProductionUnit>();

        /// <summary>Active work cards of the line and all stations; refreshed in place.</summary>
        public ObservableCollection<WorkCard> ActiveWorkCards { get; } = new ObservableCollection<WorkCard>();

        public List<MaterialScrapType> MaterialScrapTypes { get; private set; } = new List<MaterialScrapType>();

        public Regex EmployeeNumberCodeRegex { get; private set; } = new Regex(@"^\S+$");
        public Regex ProductTrackingNumberCodeRegex { get; private set; } = new Regex(@"^\S+$");
        public Regex BoxTagCodeRegex { get; private set; } = new Regex(@"^\S+$");

        public event EventHandler InitializationFinished;

        private EpiCollectionJob EpiCollectionJob { get; set; }

        /// <summary>The line followed by its stations.</summary>
        private IEnumerable<ProductionUnit> AllProductionUnits
        {
            get { return ProductionLine == null ? ProductionStations : new[] { ProductionLine }.Concat(ProductionStations); }
        }

        private Task initializeTask;

        /// <summary>
        /// Loads everything for the line that the login opened. A second call while (or after) the
        /// first runs gets the same task; a failed load can be started again.
        /// </summary>
        public Task InitializeAsync(ProductionUnit productionLine)
        {
            if (initializeTask == null || initializeTask.IsFaulted || initializeTask.IsCanceled)
                initializeTask = LoadAsync(productionLine);
            return initializeTask;
        }

        private async Task LoadAsync(ProductionUnit productionLine)
        {
            ProductionLine = productionLine ?? throw new ArgumentNullException(nameof(productionLine));
            ProductionStations.Clear();
            var stations = await ProductionUnitHelper.GetSubUnitsAsync(productionLine.Id);
            if (stations != null)
                ProductionStations.AddRange(stations);

            await LoadCodeRulesAsync();
            MaterialScrapTypes = await MaterialScrapHelper.GetMaterialScrapTypesAsync() ?? new List<MaterialScrapType>();

            foreach (var unit in AllProductionUnits)
            {
                unit.Tools = await ProductionUnitHelper.GetProductionUnitToolsAsync(unit.Id, null, true) ?? new List<ProductionUnitTool>();
                await RefreshStationsWorkersAsync(unit);
            }
            await RefreshCurrentWorksAsync(null);
            await productionLine.RefreshMaterials(false);
            await InitializeWorkShiftAsync();

            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput);
            EpiCollectionJob = new EpiCollectionJob { IsEnabled = true };
            EpiCollectionJob.RefreshStatus();

            InitializationFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Shutdown()
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
            if (EpiCollectionJob != null)
            {
                EpiCollectionJob.IsEnabled = false;
                EpiCollectionJob.Stop();
            }
        }

        private async Task LoadCodeRulesAsync()
        {
            var codes = new[] { EmployeeNumberCode, ProductTrackingNumberCode, MaterialTrackingNumberCode, BoxTagCode };
            var rules = await CodeRuleHelper.GetCodeRulesAsync(codes);
            // Rules are tried in the order of codes, so a scan that fits two rules gets the first.
            codeRules = codes
                .Select(c => new { Code = c, Rule = rules?.FirstOrDefault(r => string.Equals(r.Code, c, StringComparison.OrdinalIgnoreCase)) })
                .Where(a => !string.IsNullOrEmpty(a.Rule?.ValidationRegex))
                .Select(a => new KeyValuePair<string, Regex>(a.Code, new Regex(a.Rule.ValidationRegex, a.Rule.TextCase == TextCase.Default ? RegexOptions.IgnoreCase : RegexOptions.None)))
                .ToList();
            EmployeeNumberCodeRegex = FindCodeRegex(EmployeeNumberCode) ?? EmployeeNumberCodeRegex;
            ProductTrackingNumberCodeRegex = FindCodeRegex(ProductTrackingNumberCode) ?? ProductTrackingNumberCodeRegex;
            BoxTagCodeRegex = FindCodeRegex(BoxTagCode) ?? BoxTagCodeRegex;
        }

        private Regex FindCodeRegex(string code)
        {
            return codeRules.FirstOrDefault(r => string.Equals(r.Key, code, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// Returns the code of the first loaded code rule that the code matches, or null when none
        /// does.
        /// </summary>
        public string AnalyzeBarcodeType(string code)
        {
            if (string.IsNullOrEmpty(code))
                return null;
            return codeRules.FirstOrDefault(r => r.Value.IsMatch(code)).Key;
        }

        public List<int> GetAllProductionOrderIds()
        {
            return ActiveWorkCards.Select(wc => wc.ProductionOrderId).Distinct().ToList();
        }

        #region Current works, workers, materials

        /// <summary>Fire-and-forget form; errors go to the message host.</summary>
        public async void RefreshCurrentWorks(IEnumerable<int> productionUnitIds = null)
        {
            try
            {
                await RefreshCurrentWorksAsync(productionUnitIds);
            }
            catch (Exception ex)
            {
                MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
            }
        }

        /// <summary>
        /// Reloads the active work cards of the given units (all units when null), their current
        /// card and their check rules.
        /// </summary>
        public async Task RefreshCurrentWorksAsync(IEnumerable<int> productionUnitIds)
        {
            var ids = productionUnitIds?.ToList();
            var units = AllProductionUnits.Where(pu => ids == null || ids.Contains(pu.Id)).ToList();
            foreach (var unit in units)
            {
                var cards = await ProductionUnitHelper.GetActiveWorkCardsAsync(new[] { unit.Id }) ?? new List<WorkCard>();
                foreach (var old in unit.WorkCards)
                    ActiveWorkCards.Remove(old);
                unit.WorkCards.Clear();
                unit.WorkCards.AddRange(cards);
                ActiveWorkCards.AddRange(cards);
                unit.CurrentWorkCard = cards.FirstOrDefault(wc => wc.Status == WorkCardStatus.InProduction) ?? cards.FirstOrDefault();

                var procedureIds = cards.Select(wc => wc.ProcedureId).Distinct().ToList();
                unit.ProcedureCheckRules = procedureIds.Any()
                    ? await ProcedureCheckRuleHelper.GetListAsync(procedureIds) ?? new List<ProcedureCheckRule>()
                    : new List<ProcedureCheckRule>();
            }
            CurrentWorkCard = ProductionLine?.CurrentWorkCard;
            if (units.Contains(ProductionLine))
                RefreshInAbnormalState();
            EpiCollectionJob?.RefreshStatus();
        }

        public Task RefreshWorkersAsync(int productionUnitId)
        {
            var unit = AllProductionUnits.FirstOrDefault(pu => pu.Id == productionUnitId);
            return unit == null ? Task.CompletedTask : RefreshStationsWorkersAsync(unit);
        }

        public async Task RefreshStationsWorkersAsync(ProductionUnit productionUnit)
        {
            var workers = await ProductionUnitHelper.GetCurrentWorkersAsync(productionUnit.Id);
            productionUnit.Workers.Clear();
            if (workers != null)
                productionUnit.Workers.AddRange(workers);
        }

        public async void RefreshStationMaterialsSummary(ProductionUnit productionUnit)
        {
            try
            {
                if (productionUnit?.CurrentWorkCard is WorkCard wc)
                    productionUnit.MaterialsSummary = await ProductionUnitMaterialHelper.GetRegisteredMaterialsSummaryAsync(productionUnit.Id, wc.ProductionOrderId);
            }
            catch (Exception ex)
            {
                MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
            }
        }

        #endregion

        #region Work shift and abnormal state

        /// <summary>
        /// Takes the enabled shift whose time span holds the current time. When none does, the
        /// operator picks one.
        /// </summary>
        private async Task InitializeWorkShiftAsync()
        {
            var shifts = (await WorkShiftHelper.GetAllAsync() ?? new List<WorkShift>()).Where(ws => ws.IsEnabled).ToList();
            var now = DateTime.Now.TimeOfDay;
            var shift = shifts.FirstOrDefault(ws => ws.StartTimeSpan <= ws.EndTimeSpan
                ? now >= ws.StartTimeSpan && now < ws.EndTimeSpan
                : now >= ws.StartTimeSpan || now < ws.EndTimeSpan);
            if (shift == null && shifts.Any())
            {
                // Owned by the active window (the Topmost login box at login), so it does not open behind it.
                var dialog = new SelectWorkShfitDialog { WorkShifts = shifts, SelectedWorkShift = shifts.First(),
                    Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) };
                if (dialog.ShowDialog() == true)
                    shift = dialog.SelectedWorkShift;
            }
            WorkShift = shift;
        }

        /// <summary>
        /// Takes the line's workers off shift and makes the given shift the current one.
        /// </summary>
        public async Task<bool> SwitchWorkShiftAsync(WorkShift workShift)
        {
            if (workShift == null || ProductionLine == null)
                return false;
            if (!await ProductionHelper.WorkShiftOfflineAsync(ProductionLine.Id))
                return false;
            WorkShift = workShift;
            foreach (var unit in AllProductionUnits.ToList())
                await RefreshStationsWorkersAsync(unit);
            MessageHost.Default.AddMessage(MessageLevel.Information, ProductionLine.Code, "Switch Work Shift", workShift.Name, null, MessageBehaviour.Toast);
            return true;
        }

        /// <summary>
        /// Sets IsInAbnormalState from the active abnormal times of the line's current order.
        /// </summary>
        public async void RefreshInAbnormalState()
        {
            try
            {
                var line = ProductionLine;
                var orderId = CurrentWorkCard?.ProductionOrderId;
                if (line == null || orderId == null)
                {
                    IsInAbnormalState = false;
                    return;
                }
                var times = await ProductionHelper.GetActiveProductionTimes(orderId.Value, line.Id, ProductionTimeType.Abnormal);
                IsInAbnormalState = times != null && times.Any();
            }
            catch (Exception ex)
            {
                MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
            }
        }

        #endregion

        #region Work reports

        private int GetWorkShiftId()
        {
            return WorkShift?.Id ?? throw new InvalidOperationException("Please select a work shift.");
        }

        private string GetQCTag(ProductionUnit productionUnit)
        {
            return string.IsNullOrEmpty(productionUnit.QCTag) ? ProductionLine?.QCTag : productionUnit.QCTag;
        }

        /// <summary>Reports the whole current order of the unit as finished (full inspection).</summary>
        public async Task<bool> WorkReportOneAsync(ProductionUnit productionUnit)
        {
            var workCard = productionUnit.CurrentWorkCard ?? throw new InvalidOperationException("There is no work card in production.");
            var works = await WorkReportHelper.ReportFinishOneAsync(productionUnit.Id, GetWorkShiftId(), workCard.ProductionOrderId, ProductQuality.Good, GetQCTag(productionUnit));
            return OnWorkReported(productionUnit, works);
        }

        /// <summary>Reports a finished quantity on the given batch work card, or on the unit's current (or first) one.</summary>
        public async Task<bool> WorkReportByBatchAsync(ProductionUnit productionUnit, double quantity, WorkCard workCard = null)
        {
            var current = productionUnit.CurrentWorkCard;
            workCard ??= (current?.TrackAccuracy == MaterialTrackAccuracy.ByBatch ? current : null)
                ?? productionUnit.WorkCards.FirstOrDefault(wc => wc.TrackAccuracy == MaterialTrackAccuracy.ByBatch)
                ?? throw new InvalidOperationException("There is no work card in production.");
            var works = await WorkReportHelper.ReportFinishByBatchAsync(productionUnit.Id, GetWorkShiftId(), workCard.ProductionOrderId, quantity, ProductQuality.Good, GetQCTag(productionUnit));
            return OnWorkReported(productionUnit, works);
        }

        /// <summary>Reports a repair of the given products with the materials used.</summary>
        public async Task<bool> WorkReportRepairAsync(ProductionUnit productionUnit, WorkCard workCard, List<int> productIds, List<MaterialUsage> materials)
        {
            var works = await WorkReportHelper.ReportRepairAsync(productionUnit.Id, GetWorkShiftId(), workCard.ProductionOrderId, productIds, materials, ProductQuality.Good, GetQCTag(productionUnit));
            return OnWorkReported(productionUnit, works);
        }

        /// <summary>Reports one product, given by its tracking number, at the unit.</summary>
        private async Task<bool> WorkReportByPieceAsync(ProductionUnit productionUnit, string productTrackingNumber)
        {
            var works = await WorkReportHelper.ReportFinishByPieceAsync(productionUnit.Id, GetWorkShiftId(), productTrackingNumber, ProductQuality.Good, GetQCTag(productionUnit));
            return OnWorkReported(productionUnit, works);
        }

        /// <summary>Reports one piece of the unit's current order by a material tracking number.</summary>
        private async Task<bool> WorkReportByJitAsync(ProductionUnit productionUnit, string materialTrackingNumber)
        {
            var workCard = productionUnit.CurrentWorkCard ?? throw new InvalidOperationException("There is no work card in production.");
            var works = await WorkReportHelper.ReportFinishByJitAsync(productionUnit.Id, GetWorkShiftId(), workCard.ProductionOrderId, materialTrackingNumber, ProductQuality.Good, GetQCTag(productionUnit));
            return OnWorkReported(productionUnit, works);
        }

        private bool OnWorkReported(ProductionUnit productionUnit, List<ProductionWork> works)
        {
            if (works == null)
                return false;
            productionUnit.CurrentError = null;
            MessageHost.Default.AddMessage(MessageLevel.Information, productionUnit.Code, "Work Report", "Work report succeeded.", null, MessageBehaviour.Toast | MessageBehaviour.Voice, "WorkReportSuccess");
            RefreshCurrentWorks(GetReportedUnitIds(works).Concat(new[] { productionUnit.Id }).Distinct().ToList());
            return true;
        }

        private List<int> GetReportedUnitIds(IEnumerable<ProductionWork> works)
        {
            var ids = works.SelectMany(w => new[] { w.ProductionUnitId, w.ProductionUnitById }).ToList();
            return AllProductionUnits.Select(pu => pu.Id).Where(ids.Contains).ToList();
        }

        /// <summary>
        /// Work reported elsewhere (hub message "WorkReported"): refreshes the units of this line
        /// that the works touch. May be called from any thread.
        /// </summary>
        public void OnRemoteWorkReported(List<ProductionWork> productionWorks)
        {
            if (productionWorks == null || !productionWorks.Any())
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var ids = GetReportedUnitIds(productionWorks);
                if (ids.Any())
                    RefreshCurrentWorks(ids);
            }));
        }

        #endregion

        #region Station scans

        /// <summary>
        /// Takes a scan whose prefix is the tool code of the line or a station; other scans are left
        /// to the other monitors.
        /// </summary>
        private bool OnBarcodeInput(string barcode)
        {
            if (!Dispatcher.CheckAccess())
                return (bool)Dispatcher.Invoke(new Func<string, bool>(OnBarcodeInput), barcode);
            var code = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out var prefix);
            if (code == null || string.IsNullOrEmpty(prefix))
                return false;
            var unit = AllProductionUnits.FirstOrDefault(pu => pu.Tools != null && pu.Tools.Any(t => string.Equals(t.ToolCode, prefix, StringComparison.OrdinalIgnoreCase)));
            if (unit == null)
                return false;
            HandleStationScan(unit, code);
            return true;
        }

        private async void HandleStationScan(ProductionUnit unit, string code)
        {
            try
            {
                switch (AnalyzeBarcodeType(code))
                {
                    case EmployeeNumberCode:
                        var online = unit.Workers.Any(w => string.Equals(w.EmployeeNumber, code, StringComparison.OrdinalIgnoreCase));
                        if (online)
                            await ProductionUnitHelper.WorkerOfflineAsync(unit.Id, code);
                        else
                            await ProductionUnitHelper.WorkerOnlineAsync(unit.Id, code, true);
                        await RefreshStationsWorkersAsync(unit);
                        MessageHost.Default.AddMessage(MessageLevel.Information, unit.Code, online ? "Worker Offline" : "Worker Online", code, null, MessageBehaviour.Toast);
                        break;
                    case ProductTrackingNumberCode:
                        await WorkReportByPieceAsync(unit, code);
                        break;
                    case MaterialTrackingNumberCode:
                        await WorkReportByJitAsync(unit, code);
                        break;
                    case BoxTagCode:
                        await ProductionUnitMaterialHelper.MaterialFeedingAsync(unit.Id, code);
                        await unit.RefreshMaterials();
                        MessageHost.Default.AddMessage(MessageLevel.Information, unit.Code, "Material Feeding", code, null, MessageBehaviour.Toast);
                        break;
                    default:
                        throw new InvalidOperationException("Unknown barcode: " + code);
                }
            }
            catch (Exception ex)
            {
                unit.CurrentError = new ProductionUnitError(ex.GetType().Name, ex.Message, MessageLevel.Error);
                MessageHost.Default.AddMessage(MessageLevel.Error, unit.Code, "Error", ex.Message, null, MessageBehaviour.Toast | MessageBehaviour.Voice);
            }
        }

        #endregion
    }
}
