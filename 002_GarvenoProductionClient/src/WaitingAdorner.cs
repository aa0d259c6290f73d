using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// 대기 표시(대기 문구)를 나타내는 컨트롤. 
    /// 일정 시간 이상 작업이 필요한 경우, 작업이 끝나기 전이라는 표시를 준다.
    /// (예) 서버로 부터 자료 받음, 파일 읽음.
    /// 사용 방법 : 대기 액션 전 WaitingControl을 Context의 Attached의 부모 색으로 초기화하고, Visibility를 UI에 나타난다.
    /// 대기 액션 동작 OK.
    /// 대기 액션 종료 후 WaitingControl을 서브에서 없애준다.
    /// (제어 : 고유 ID. 리스트에 담아서.)
    /// </summary>
    public class WaitingAdorner : Adorner
    {
        /// <summary>
        /// Single visual child; the adorner draws nothing itself and only hosts this control over
        /// the adorned element.
        /// </summary>
        private readonly WaitingControl waitingControl;

        /// <summary>
        /// AddOwner shares one property between this adorner and the hosted WaitingControl; the
        /// hosted control is bound to it below.
        /// </summary>
        public new static readonly DependencyProperty MessageProperty =
            WaitingControl.MessageProperty.AddOwner(typeof(WaitingAdorner));

        public new static readonly DependencyProperty AllowCancelProperty =
            WaitingControl.AllowCancelProperty.AddOwner(typeof(WaitingAdorner));

        public new static readonly RoutedEvent CancelEvent =
            WaitingControl.CancelEvent.AddOwner(typeof(WaitingAdorner));

        public WaitingAdorner(UIElement uIElement)
            : base(uIElement)
        {
            this.waitingControl = new WaitingControl();

            // Bindings keep the hosted control in step with this adorner's Message and
            // AllowCancel.
            waitingControl.SetBinding(WaitingControl.MessageProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath(WaitingAdorner.MessageProperty.Name)
            });

            waitingControl.SetBinding(WaitingControl.AllowCancelProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath(WaitingAdorner.AllowCancelProperty.Name)
            });

            waitingControl.Cancel += new RoutedEventHandler(WaitingControl_Cancel);

            // The child must be registered as a visual child, or it is neither rendered nor
            // hit-tested.
            AddVisualChild(waitingControl);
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

        /// <summary>
        /// Must always match GetVisualChild: exactly one child, at index 0.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return waitingControl;
            }

            return base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The hosted control gets the full adorned size, so the overlay covers the whole
            // element.
            waitingControl.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            waitingControl.Arrange(new Rect(finalSize));
            return base.ArrangeOverride(finalSize);
        }

        private void WaitingControl_Cancel(object sender, RoutedEventArgs e)
        {
            if (AllowCancel)
            {
                // The same event args are raised again from this adorner, so handlers on the
                // adorner see them too; marked handled so the bubbling route does not run them twice.
                RaiseEvent(e);
                e.Handled = true;
            }
        }

        //Adorner 클래스다보니까, Message는 AffectsRender해도. 바인딩 안된다. 그래서 한번 처리 해주자.
        public void SetMessage(string message)
        {
            // The adorner can be updated from a worker thread; off the UI thread the call is
            // queued at Background priority and repeated on the dispatcher thread.
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    this.SetMessage(message);
                }));
                return;
            }

            this.Message = message;
        }
    }

}
