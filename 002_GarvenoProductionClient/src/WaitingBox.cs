using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// 특정 DataGrid안에서 대기중이 표시가 필요할 때 사용.
    /// </summary>
    public class WaitingBox : ContentControl
    {
        /// <summary>
        /// Shares Message and AllowCancel with WaitingControl so the template can pass them
        /// straight through.
        /// </summary>
        public new static readonly DependencyProperty MessageProperty =
            WaitingControl.MessageProperty.AddOwner(typeof(WaitingBox));

        public new static readonly DependencyProperty AllowCancelProperty =
            WaitingControl.AllowCancelProperty.AddOwner(typeof(WaitingBox));

        /// <summary>
        /// When IsWaiting changes, commands are queried again so their enabled state follows the
        /// waiting state at once.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = DependencyProperty.Register("IsWaiting",
            typeof(bool), typeof(WaitingBox), new FrameworkPropertyMetadata(
                false, FrameworkPropertyMetadataOptions.AffectsMeasure, (d, e) =>
                {
                    CommandManager.InvalidateRequerySuggested();
                }));

        /// <summary>
        /// This registers WaitingAdorner, not WaitingBox, as an owner; the field holds the same
        /// event as WaitingControl.CancelEvent.
        /// </summary>
        public new static readonly RoutedEvent CancelEvent =
            WaitingControl.CancelEvent.AddOwner(typeof(WaitingAdorner));

        public WaitingBox()
        {
            // Catches Cancel bubbling from a WaitingControl in the template.
            this.AddHandler(WaitingControl.CancelEvent, new RoutedEventHandler(WaitingControl_Cancel));
        }

        /// <summary>
        /// WaitingControl 컨트롤에서 App를 호출하는 대표적 이벤트.
        /// </summary>
        public new event RoutedEventHandler Cancel
        {
            add { AddHandler(CancelEvent, value); }
            remove { RemoveHandler(CancelEvent, value); }
        }

        public new string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public new bool AllowCancel
        {
            get { return (bool)GetValue(AllowCancelProperty); }
            set { SetValue(AllowCancelProperty, value); }
        }

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        private void WaitingControl_Cancel(object sender, RoutedEventArgs e)
        {
            // An event whose source is already this box, such as the one raised again below,
            // reaches the handlers on this box as it is, so it is not raised once more.
            if (AllowCancel && e.Source != this)
            {
                // Raised again from this box so handlers added through its Cancel event receive
                // it; marked handled so the bubbling route does not run them twice.
                RaiseEvent(e);
                e.Handled = true;
            }
        }
    }
}
