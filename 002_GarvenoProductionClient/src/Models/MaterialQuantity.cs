namespace Garveno.ProductionClient.Models
{
    using System.ComponentModel;

    /// <summary>
    /// A quantity of one material with its unit. Quantity raises PropertyChanged, and subclasses
    /// may raise it for their own properties.
    /// </summary>
    public class MaterialQuantity : INotifyPropertyChanged
    {
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSpec { get; set; }
        public int MaterialUnitId { get; set; }
        public string MaterialUnitCode { get; set; }
        public string MaterialUnitName { get; set; }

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
