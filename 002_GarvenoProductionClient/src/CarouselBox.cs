/*
 * Cycles the selection of an item list on a DispatcherTimer, moving to the next item every
 * Interval milliseconds and wrapping round to the first. OnItemsChanged keeps a valid selection
 * whenever the items change. It starts the timer once there are at least two items and AutoStart
 * is set, and stops it otherwise. Timer_Tick advances the selection and stops the timer when fewer
 * than two items remain, while IsStarted reflects whichever of Start or Stop took effect last.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Garveno.ProductionClient
{
    public class CarouselBox : Selector
    {
        #region Fileds

        /// <summary>
        /// Milliseconds between advances, 5000 by default. It is read only when Start runs, and a
        /// value of zero or less keeps Start from starting.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(nameof(Interval), typeof(long),
                typeof(CarouselBox), new PropertyMetadata(5000L));

        public static readonly DependencyProperty AutoStartProperty =
            DependencyProperty.Register(nameof(AutoStart), typeof(bool),
                typeof(CarouselBox), new PropertyMetadata(true));

        /// <summary>
        /// Outside code can only read IsStarted; Start and Stop set it through this key.
        /// </summary>
        public static readonly DependencyPropertyKey IsStartedPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsStarted), typeof(bool),
                typeof(CarouselBox), new PropertyMetadata(false));

        public static readonly DependencyProperty IsStartedProperty = IsStartedPropertyKey.DependencyProperty;
        #endregion

        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread it was created on, so Timer_Tick can
        /// set SelectedItem directly.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();

        static CarouselBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CarouselBox),
                new FrameworkPropertyMetadata(typeof(CarouselBox)));
        }

        public CarouselBox()
        {
            timer.Tick += Timer_Tick;
        }

        #region Properties
        public long Interval
        {
            get { return (long)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public bool AutoStart
        {
            get { return (bool)GetValue(AutoStartProperty); }
            set { SetValue(AutoStartProperty, value); }
        }

        public bool IsStarted
        {
            get { return (bool)GetValue(IsStartedProperty); }
            private set { SetValue(IsStartedPropertyKey, value); }
        }

        #endregion

        public void Stop()
        {
            IsStarted = false;
            timer.Stop();
        }

        public void Start()
        {
            // Returns without touching the timer when it is already running, so a repeated call
            // does not restart the countdown.
            if (IsStarted || timer?.IsEnabled == true)
                return;

            if (Interval > 0)
            {
                IsStarted = true;
                timer.Interval = TimeSpan.FromMilliseconds(Interval);
                timer.Start();
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (Items == null)
            {
                Stop();
                SelectedItem = null;
            }
            else
            {
                // A selection that is no longer among the items is replaced with the first item,
                // or with null when the list is empty.
                if (SelectedItem == null || !Items.Contains(SelectedItem))
                {
                    SelectedItem = Items.OfType<object>().FirstOrDefault();
                }

                if (Items.Count > 1)
                {
                    if (AutoStart)
                        Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (Items == null || Items.Count == 0)
            {
                SelectedItem = null;
                Stop();
                return;
            }

            // A single item is selected and the timer stopped, since there is nothing to cycle to.
            if (Items.Count == 1)
            {
                SelectedItem = Items[0];
                Stop();
                return;
            }

            // With no selection, the tick selects the first item rather than the second.
            if (SelectedItem == null)
            {
                SelectedItem = Items[0];
                return;
            }

            // Advances with wraparound: with three items and the third selected, index becomes 3,
            // which is not less than Count, so the first item is selected. A selected item missing
            // from the list also falls back to the first.
            var index = Items.IndexOf(SelectedItem);
            if (index > -1)
            {
                index += 1;

                if (index < Items.Count)
                    SelectedItem = Items[index];
                else
                    SelectedItem = Items[0];
            }
            else
            {
                SelectedItem = Items[0];
            }
        }
    }
}
