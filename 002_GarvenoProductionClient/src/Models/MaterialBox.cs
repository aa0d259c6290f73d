namespace Garveno.ProductionClient.Models
{
    using System.ComponentModel;
    using Garveno.Client.Models;

    /// <summary>
    /// A box of one material. StockStatus tells where the box is kept. IsSelected is client-side
    /// only.
    /// </summary>
    public class MaterialBox : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Code { get; set; }

        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSpecification { get; set; }

        public double Quantity { get; set; }
        public WarehouseStatus StockStatus { get; set; }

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
