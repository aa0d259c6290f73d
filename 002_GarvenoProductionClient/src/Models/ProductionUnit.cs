/*
 * Defines the production unit model, which notifies listeners of changes, along with small types
 * it uses: an error with a title, message and level, an output box record and a tool assignment.
 * ProductionUnit raises PropertyChanged only when one of its four notifying properties actually
 * changes. RefreshMaterials reads CurrentWorkCard, so set that first to get the intended order's
 * materials.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using Garveno.Client;
    using Garveno.Client.Models;
    using Garveno.ProductionClient.Remote;

    /// <summary>
    /// A production line or one of its stations, with its active work cards, tools, check rules,
    /// workers and materials. WorkCards, Workers and Materials keep one instance, so handlers
    /// attached to them stay valid when the lists are refreshed.
    /// </summary>
    public class ProductionUnit : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string QCTag { get; set; }

        public ObservableCollection<WorkCard> WorkCards { get; } = new ObservableCollection<WorkCard>();
        /// <summary>
        /// Tools and ProcedureCheckRules are settable plain lists. Replacing one swaps the instance
        /// and sends no notice, so code holding the old list will not see the new entries.
        /// </summary>
        public List<ProductionUnitTool> Tools { get; set; } = new List<ProductionUnitTool>();
        public List<ProcedureCheckRule> ProcedureCheckRules { get; set; } = new List<ProcedureCheckRule>();
        public ObservableCollection<ProductionUnitWorker> Workers { get; } = new ObservableCollection<ProductionUnitWorker>();

        /// <summary>
        /// Loaded materials of the unit for its current work card's order, filled by RefreshMaterials.
        /// </summary>
        public ObservableCollection<MaterialQuantity> Materials { get; } = new ObservableCollection<MaterialQuantity>();

        private WorkCard _CurrentWorkCard;
        public WorkCard CurrentWorkCard
        {
            get { return _CurrentWorkCard; }
            // The inequality check stops repeated assignments of the same value from raising
            // PropertyChanged again.
            set { if (_CurrentWorkCard != value) { _CurrentWorkCard = value; OnPropertyChanged(nameof(CurrentWorkCard)); } }
        }

        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { if (_IsBusy != value) { _IsBusy = value; OnPropertyChanged(nameof(IsBusy)); } }
        }

        private ProductionUnitError _CurrentError;
        public ProductionUnitError CurrentError
        {
            get { return _CurrentError; }
            // Setting null clears the error, and it also notifies listeners when an error was
            // present before.
            set { if (_CurrentError != value) { _CurrentError = value; OnPropertyChanged(nameof(CurrentError)); } }
        }

        private StationMaterialsSummary _MaterialsSummary;
        public StationMaterialsSummary MaterialsSummary
        {
            get { return _MaterialsSummary; }
            set { if (_MaterialsSummary != value) { _MaterialsSummary = value; OnPropertyChanged(nameof(MaterialsSummary)); } }
        }

        /// <summary>
        /// Reloads Materials from the server: the loaded materials of the current work card's
        /// order, with those of the sub-units when includeSubs is true.
        /// </summary>
        public async Task RefreshMaterials(bool includeSubs = true)
        {
            // With no current work card, the order id falls back to 0 instead of throwing. For
            // example, a null CurrentWorkCard sends productionOrderId 0 to the helper.
            var productionOrderId = this.CurrentWorkCard?.ProductionOrderId ?? 0;
            // Only materials with the status Loaded are requested. includeSubs is passed through
            // unchanged.
            var items = await ProductionUnitMaterialHelper.GetMaterialSummaryAsync(this.Id, productionOrderId, new int[0], ProductionMaterialStatus.Loaded, includeSubs);
            // The clear runs after the await. Materials keeps its old entries while the request is
            // pending and stays untouched if the call throws. It is emptied even when the helper
            // returns null.
            this.Materials.Clear();
            if (items != null)
                this.Materials.AddRange(items);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The one-argument constructor leaves Title null. Both shorter constructors leave Level at its
    /// default MessageLevel value.
    /// </summary>
    public class ProductionUnitError
    {
        public ProductionUnitError(string message)
        {
            this.Message = message;
        }

        public ProductionUnitError(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        public ProductionUnitError(string title, string message, MessageLevel level)
        {
            this.Title = title;
            this.Message = message;
            this.Level = level;
        }

        public MessageLevel Level { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class ProductionOutputBox : IEntity, IEntity<int>
    {
        public int Id { get; set; }

        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }

        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSpecification { get; set; }

        public int MaterialBoxId { get; set; }
        public string MaterialBoxCode { get; set; }

        public double Quantity { get; set; }
        public DateTime OutputTime { get; set; }
        /// <summary>
        /// StockInId is nullable, so an output box can exist with no stock-in linked.
        /// </summary>
        public int? StockInId { get; set; }   
        public string StockInNumber { get; set; }
    }

    public class ProductionUnitTool : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }
        public int ToolId { get; set; }
        public string ToolCode { get; set; }
        public string ToolName { get; set; }
        public string ToolType { get; set; }
        public string Identifier1 { get; set; }
        public string Identifier2 { get; set; }
        public bool IsEnabled { get; set; }
    }
}
