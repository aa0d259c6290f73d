namespace Garveno.ProductionClient.Models
{
    using System;
    using System.ComponentModel;
    using Garveno.Client.Models;

    /// <summary>
    /// One tracked product. BoxId is null until the product is packed. IsSelected is client-side
    /// only.
    /// </summary>
    public class Product : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string TrackingNumber { get; set; }
        public int ProductionOrderId { get; set; }
        public int? BoxId { get; set; }
        public ProductStatus Status { get; set; }
        public ProductOrderOfOutput OrderOfOutput { get; set; }
        public DateTime? ProductionFinishTime { get; set; }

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
