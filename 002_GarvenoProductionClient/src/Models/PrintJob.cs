namespace Garveno.ProductionClient.Models
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A print job kept in the local store. Status and ErrorMessage raise PropertyChanged while
    /// the job runs.
    /// </summary>
    public class PrintJob : INotifyPropertyChanged
    {
        public long Id { get; set; }
        public string DocumentType { get; set; }
        public string Subject { get; set; }
        public string Url { get; set; }
        public string PrinterName { get; set; }
        public string LocalFileName { get; set; }
        public DateTime CreateTime { get; set; }

        private PrintJobStatus _Status;
        public PrintJobStatus Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; OnPropertyChanged(nameof(Status)); } }
        }

        private string _ErrorMessage;
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { if (_ErrorMessage != value) { _ErrorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
