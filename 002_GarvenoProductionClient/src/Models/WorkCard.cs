namespace Garveno.ProductionClient.Models
{
    using System.ComponentModel;
    using Garveno.Client.Models;

    /// <summary>
    /// One production order's work at one production unit. The order's number, status and type are
    /// carried along so a card can stand in for its order.
    /// </summary>
    public class WorkCard : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Number { get; set; }

        public int ProductionOrderId { get; set; }
        public string ProductionOrderNumber { get; set; }
        public ProductionOrderStatus ProductionOrderStatus { get; set; }
        public string ProductionOrderType { get; set; }

        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }

        public int ProcedureId { get; set; }
        public string ProcessMethod { get; set; }
        public MaterialTrackAccuracy TrackAccuracy { get; set; }

        /// <summary>
        /// True for the card at the last procedure of the order, the one whose reports finish
        /// products.
        /// </summary>
        public bool IsEndPoint { get; set; }
        public double UnfinishedQuantity { get; set; }

        private WorkCardStatus _Status;
        public WorkCardStatus Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; OnPropertyChanged(nameof(Status)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
