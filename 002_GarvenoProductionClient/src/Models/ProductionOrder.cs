namespace Garveno.ProductionClient.Models
{
    using System.ComponentModel;
    using Garveno.Client.Models;

    /// <summary>
    /// Production order as listed for a line. IsSelected is client-side only.
    /// </summary>
    public class ProductionOrder : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Type { get; set; }

        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public double Quantity { get; set; }

        public MaterialTrackAccuracy TrackAccuracy { get; set; }

        /// <summary>
        /// Null until materials have been claimed for the order.
        /// </summary>
        public int? MaterialClaimId { get; set; }
        public bool IsEnabled { get; set; }

        private ProductionOrderStatus _Status;
        public ProductionOrderStatus Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; OnPropertyChanged(nameof(Status)); } }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { if (_IsSelected != value) { _IsSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
