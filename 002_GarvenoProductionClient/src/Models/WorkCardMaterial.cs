namespace Garveno.ProductionClient.Models
{
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// A material needed by a work card, with the boxes that hold it. DemandQuantity is worked out
    /// on the client; Quantity and IsExpanded raise PropertyChanged.
    /// </summary>
    public class WorkCardMaterial : INotifyPropertyChanged
    {
        public int WorkCardId { get; set; }
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSpec { get; set; }
        public bool IsSmallPiece { get; set; }
        public double UnitQuantity { get; set; }
        public List<WorkCardMaterialBox> Boxes { get; set; }

        private double _DemandQuantity;
        public double DemandQuantity
        {
            get { return _DemandQuantity; }
            set { if (_DemandQuantity != value) { _DemandQuantity = value; OnPropertyChanged(nameof(DemandQuantity)); } }
        }

        private double _Quantity;
        public double Quantity
        {
            get { return _Quantity; }
            set { if (_Quantity != value) { _Quantity = value; OnPropertyChanged(nameof(Quantity)); } }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { if (_IsExpanded != value) { _IsExpanded = value; OnPropertyChanged(nameof(IsExpanded)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
