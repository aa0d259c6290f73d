namespace Garveno.ProductionClient.Models
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A message shown to the operator and kept in the local store. A new message is active until
    /// it is dismissed; IsActive raises PropertyChanged.
    /// </summary>
    public class Message : INotifyPropertyChanged
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Body { get; set; }
        public string Icon { get; set; }
        public string ProductionUnitCode { get; set; }
        public MessageLevel Level { get; set; }
        public MessageBehaviour Behaviour { get; set; }
        public string Source { get; set; }
        public string GroupName { get; set; }
        public DateTime CreateTime { get; set; }

        private bool _IsActive = true;
        public bool IsActive
        {
            get { return _IsActive; }
            set { if (_IsActive != value) { _IsActive = value; OnPropertyChanged(nameof(IsActive)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
