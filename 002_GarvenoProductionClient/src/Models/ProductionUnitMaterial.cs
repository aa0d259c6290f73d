namespace Garveno.ProductionClient.Models
{
    using System.ComponentModel;
    using Garveno.Client.Models;

    /// <summary>
    /// A material box registered at a production unit. IsSelected is client-side only.
    /// </summary>
    public class ProductionUnitMaterial : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int MaterialBoxId { get; set; }
        public string MaterialBoxCode { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Specification { get; set; }
        public double Quantity { get; set; }
        public ProductionMaterialStatus Status { get; set; }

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
