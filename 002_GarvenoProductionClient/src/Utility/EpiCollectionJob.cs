/*
 * Prompts operators for process inspections on the most recent work card of any production
 * station. RefreshStatus asks ProductionHelper for the next inspection type. For a first-piece
 * check it opens the entry dialog at once; for any other type it starts a countdown through
 * StartNext. A one-second DispatcherTimer updates TimeLeft while Waiting and calls CollectEpiAsync
 * when the countdown reaches zero. After the modal dialog closes, the job stops and RefreshStatus
 * works out the next step. The job stops whenever IsEnabled is false, no work card exists or no
 * inspection is due.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.ProductionClient.Dialogs;

namespace Garveno.ProductionClient.Utility
{
    public class EpiCollectionJob : System.ComponentModel.INotifyPropertyChanged
    {
        public enum JobStatus { Stopped, Waiting, Collecting }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

         /// <summary>
         /// Holds the order the current countdown belongs to, so that a different order on the
         /// latest work card makes RefreshStatus query again.
         /// </summary>
         int lastProductionOrderId;
        readonly DispatcherTimer timer;
        readonly TimeSpan MinimalInterval = new TimeSpan(0, 5, 0);

        DateTime _NextTime;
        TimeSpan _Interval = new TimeSpan(2, 0, 0);
        TimeSpan _TimeLeft;
        JobStatus _Status;
        bool _IsEnabled;

        public EpiCollectionJob()
        {
            // Created stopped; only StartNext starts it. Ticks run on
            // AppStatus.Default.Dispatcher, so the handler and the dialog share that dispatcher's
            // thread.
            timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Background, Timer_Elapsed, AppStatus.Default.Dispatcher);
        }

        public DateTime NextTime
        {
            get { return _NextTime; }
            set
            {
                if (_NextTime != value)
                {
                    _NextTime = value;
                    OnPropertyChanged(nameof(NextTime));
                }
            }
        }
        public TimeSpan TimeLeft
        {
            get { return _TimeLeft; }
            set
            {
                if (_TimeLeft != value)
                {
                    _TimeLeft = value;
                    OnPropertyChanged(nameof(TimeLeft));
                }
            }
        }
        public JobStatus Status
        {
            get { return _Status; }
            private set
            {
                if (_Status != value)
                {
                    _Status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }
        public TimeSpan Interval
        {
            get { return _Interval; }
            set
            {
                // Clamping happens before the comparison: assigning 2 minutes stores 5 minutes,
                // and assigning 1 minute when the value is already 5 raises no event.
                if (value < MinimalInterval)
                    value = MinimalInterval;

                if (value != _Interval)
                {
                    _Interval = value;
                    OnPropertyChanged(nameof(Interval));
                }
            }
        }
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public void Stop()
        {
            Status = JobStatus.Stopped;
            timer.Stop();
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set while a timer-started collection is awaited. The timer keeps ticking during the
        /// await, and this flag stops those ticks from starting a second collection.
        /// </summary>
        bool readyToCollect;
        async void Timer_Elapsed(object sender, EventArgs e)
        {
            // Clearing IsEnabled takes effect on the next tick, within about one second.
            if (!IsEnabled)
                Stop();
            else if (Status == JobStatus.Waiting)
                if (!readyToCollect)
                {
                    // For example, with NextTime at 10:00:00 and the clock at 09:59:58, TimeLeft
                    // is 2 seconds.
                    TimeLeft = NextTime - DateTime.Now;
                    if (TimeLeft <= TimeSpan.Zero)
                    {
                        readyToCollect = true;
                        try
                        {
                            await CollectEpiAsync();
                        }
                        finally
                        {
                            // Cleared in finally so that an exception from the collection does not
                            // leave later ticks blocked.
                            readyToCollect = false;
                        }
                    }
                }
        }

        public async void CollectEpi()
        {
            await CollectEpiAsync();
        }

        async Task CollectEpiAsync()
        {
            var workCardQuery =
            from ps in BusinessContent.Default.ProductionStations
            from wc in ps.WorkCards
            select wc;
            var workCard = workCardQuery.LastOrDefault(); 

            if (workCard == null)
            {
                Stop();
                return;
            }

            if (Status == JobStatus.Collecting)
                return;

            var inspectionType = await ProductionHelper.GetNextEpiTypeAsync(workCard.ProductionOrderId);
            // Another call may have opened the dialog while this one awaited the query.
            if (Status == JobStatus.Collecting)
                return;
            if (!inspectionType.HasValue)
            {
                Stop();
                return;
            }

            var dialog = new CollectEpiDialog
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WorkCard = workCard,
                InspectionType = inspectionType.Value
            };

            // Set before ShowDialog so that calls made while the modal loop runs see Collecting.
            // Timer ticks do nothing then, because Status is no longer Waiting.
            Status = JobStatus.Collecting;
            dialog.ShowDialog();
            // Stopping first makes Status Stopped, so RefreshStatus always queries again and
            // restarts the countdown from the current time.
            Stop();
            RefreshStatus();
        }

        public async void RefreshStatus()
        {
            if (!IsEnabled)
            {
                Stop();
                return;
            }
            var workCardQuery =
            from ps in BusinessContent.Default.ProductionStations
            from wc in ps.WorkCards
            select wc;
            var workCard = workCardQuery.LastOrDefault(); 

            if (workCard == null)
            {
                Stop();
                return;
            }
            // A running countdown is left as it is unless the order changed, the job is stopped or
            // the deadline has passed. Repeated calls therefore don't push NextTime back.
            if (lastProductionOrderId != workCard.ProductionOrderId || Status == JobStatus.Stopped || NextTime <= DateTime.Now)
            {
                var inspectionType = await ProductionHelper.GetNextEpiTypeAsync(workCard.ProductionOrderId);
                // A null result compares unequal here and falls through to the Stop branch.
                // Because lastProductionOrderId is not updated for a first piece, the RefreshStatus
                // call after the dialog still queries for this order.
                if (inspectionType == MaterialGroupEpiLogType.FirstPiece && Status != JobStatus.Collecting)
                {
                    CollectEpi();
                }
                else if (inspectionType.HasValue)
                {
                    lastProductionOrderId = workCard.ProductionOrderId;
                    StartNext();
                }
                else
                {
                    Stop();
                }
            }
        }

        void StartNext()
        {
            Status = JobStatus.Waiting;
            // With the default two-hour interval, a start at 08:00 is due at 10:00. TimeLeft is
            // set at once so that bindings show the full interval before the first tick.
            NextTime = DateTime.Now.Add(Interval);
            TimeLeft = NextTime - DateTime.Now;
            timer.Start();
        }
    }
}
