/*
 * Control that shows a Message and, when AllowCancel is true, lets the user cancel. Its
 * Commands.Cancel binding can execute only while AllowCancel is true, and executing it raises the
 * bubbling Cancel routed event from this control. WaitingAdorner and WaitingBox listen for that
 * event and raise it again for their own handlers. A Message change triggers re-rendering, and an
 * AllowCancel change triggers re-measuring.
 */
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// 처리가 끝나기 전이라고 사용자에게 알리는 컨트롤. 
    /// 화면의 전체 또는 일부에 팝업 되면서 보이게 됨.
    /// </summary>
    public class WaitingControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// AffectsRender makes a new Message value invalidate rendering; the default is null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(WaitingControl),
                new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 취소 버튼 보이기.
        /// </summary>
        public static readonly DependencyProperty AllowCancelProperty =
            DependencyProperty.Register("AllowCancel", typeof(bool), typeof(WaitingControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        //WaitingControl에서 App로 이벤트.
        public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitingControl));

        static WaitingControl()
        {
            // Makes WPF look up the default style keyed by WaitingControl, which supplies the
            // visual template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaitingControl), new FrameworkPropertyMetadata(typeof(WaitingControl)));
        }

        public WaitingControl()
        {
            // Bound on the control itself, so the command is handled only when it is raised from
            // this control or an element inside it.
            CommandBindings.Add(new CommandBinding(Commands.Cancel, new ExecutedRoutedEventHandler(Cancel_Executed), new CanExecuteRoutedEventHandler(Cancel_CanExecute)));
        }

        /// <summary>
        /// WaitingControl 컨트롤에서 App를 호출하는 대표적 이벤트.
        /// </summary>
        public event RoutedEventHandler Cancel
        {
            add { AddHandler(CancelEvent, value); }
            remove { RemoveHandler(CancelEvent, value); }
        }


        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool AllowCancel
        {
            get { return (bool)GetValue(AllowCancelProperty); }
            set { SetValue(AllowCancelProperty, value); }
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With AllowCancel false, sources bound to Commands.Cancel inside this control are
            // disabled.
            e.CanExecute = AllowCancel;
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Checked again at execution, so nothing is raised if AllowCancel became false after
            // CanExecute ran.
            if (AllowCancel)
            {
                // The source is this control, which WaitingBox compares against itself when
                // deciding whether to raise the event again.
                RoutedEventArgs args = new RoutedEventArgs(WaitingControl.CancelEvent, this);
                RaiseEvent(args);
            }
        }

    }
}
