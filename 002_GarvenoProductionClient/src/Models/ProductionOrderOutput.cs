namespace Garveno.ProductionClient.Models
{
    using System.ComponentModel;

    /// <summary>
    /// A material that an order outputs, with the quantity entered for it. Quantity raises
    /// PropertyChanged.
    /// </summary>
    public class ProductionOrderOutput : INotifyPropertyChanged
    {
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSpecification { get; set; }
        public int MaterialUnitId { get; set; }
        public string MaterialUnitCode { get; set; }
        public string MaterialUnitName { get; set; }
        public bool IsSmallPiece { get; set; }

        private double _Quantity;
        public double Quantity
        {
            get { return _Quantity; }
            set { if (_Quantity != value) { _Quantity = value; OnPropertyChanged(nameof(Quantity)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
