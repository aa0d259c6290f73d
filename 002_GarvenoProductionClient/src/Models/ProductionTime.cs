namespace Garveno.ProductionClient.Models
{
    using System;
    using System.ComponentModel;
    using Garveno.Client.Models;

    /// <summary>
    /// A time span of an order at a production unit, such as an abnormal stop. IsSelected is
    /// client-side only.
    /// </summary>
    public class ProductionTime : IEntity, IEntity<int>, INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Reason { get; set; }
        public DateTime StartTime { get; set; }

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
