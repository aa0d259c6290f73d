/*
 * Title bar control for a Popup or DialogBox. Left-dragging it moves the enclosing Popup, and
 * while IsAutoClose is true it handles the ClosePopup command by clearing the DataContext and
 * closing the nearest Popup, or a DialogBox when there is no Popup. Dragging relies on three
 * fields shared across the mouse handlers. OnMouseDown records the popup's starting offsets and
 * the pointer position, OnMouseMove adds the pointer's movement to those offsets, and mouse up or
 * reopening the popup clears the drag flag. The close command binding is built once and attached
 * or detached only as IsAutoClose changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    public class PopupTitle : HeaderedContentControl
    {
        /// <summary>
        /// The popup's offsets at mouse down; each move adds the total pointer movement to these,
        /// not to the current offsets.
        /// </summary>
        private Point _popupOffset;
        /// <summary>
        /// Measured against the window rather than this control, so the reference point does not
        /// move along with the popup being dragged.
        /// </summary>
        private Point _MouseDownPoint;
        /// <summary>
        /// True only from a left-button press inside a Popup until the next mouse up, press or
        /// reopen.
        /// </summary>
        private bool _IsDragMoving;
        /// <summary>
        /// A single instance is kept so that the same object can later be removed from
        /// CommandBindings.
        /// </summary>
        private readonly CommandBinding _closePopupCommandBinding;

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(PopupTitle),
            new PropertyMetadata(Visibility.Visible));

        //이것하면 닫히세요? True면 닫히는것. False면 닫히지 않는다. 
        public static readonly DependencyProperty IsAutoCloseProperty =
            DependencyProperty.Register("IsAutoClose", typeof(bool), typeof(PopupTitle),
            new PropertyMetadata(OnIsAutoCloseChanged));

        static PopupTitle()
        {
            // Makes WPF look up the default style keyed by PopupTitle, which supplies its
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupTitle), new FrameworkPropertyMetadata(typeof(PopupTitle)));
        }

        public PopupTitle()
        {
            Loaded += new RoutedEventHandler(PopupTitle_Loaded);
            // Built here but attached only in OnIsAutoCloseChanged; IsAutoClose defaults to false,
            // so until it is set true this control does not handle ClosePopup.
            _closePopupCommandBinding = new CommandBinding(Commands.ClosePopup, new ExecutedRoutedEventHandler(ClosePopup_Executed), new CanExecuteRoutedEventHandler(ClosePopup_CanExecute));
        }

        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public bool IsAutoClose
        {
            get { return (bool)GetValue(IsAutoCloseProperty); }
            set { SetValue(IsAutoCloseProperty, value); }
        }

        private void PopupTitle_Loaded(object sender, RoutedEventArgs e)
        {
            // A title that is not inside a Popup never subscribes and relies on mouse up alone to
            // end a drag.
            Popup popup = UIHelper.TryFindAncestor<Popup>(this, true);

            //타이틀이 Popup에 있으면, Opened 이벤트 감시.
            if (popup != null)
            {
                // A drag can end outside the title and miss OnMouseUp; clearing the flag on reopen
                // stops a stale drag from moving the popup. Loaded runs on each reopen, so the
                // handler is removed first to keep only one.
                popup.Opened -= new EventHandler(Popup_Opened);
                popup.Opened += new EventHandler(Popup_Opened);
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            _IsDragMoving = false;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Any button press resets the flag first, so a right or middle click ends a drag in
            // progress.
            _IsDragMoving = false;

            //DragMove
            if (e.ChangedButton == MouseButton.Left)
            {
                Popup popup = UIHelper.TryFindAncestor<Popup>(this, true);
                if (popup != null)
                {
                    // Outside a Popup the flag stays false, so mouse moves do nothing.
                    _popupOffset = new Point(popup.HorizontalOffset, popup.VerticalOffset);
                    _MouseDownPoint = e.GetPosition(Window.GetWindow(this));

                    _IsDragMoving = true;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Both the pressed button and the flag are needed, so moving with the button released
            // does not drag even if the flag was left set.
            if (e.LeftButton == MouseButtonState.Pressed && _IsDragMoving)
            {
                Popup popup = UIHelper.TryFindAncestor<Popup>(this, true);
                if (popup != null)
                {
                    Point point = e.GetPosition(Window.GetWindow(this));
                    // Example: offsets (100,50), pressed at (200,200), pointer now at (230,180)
                    // gives offsets (130,30).
                    popup.HorizontalOffset = _popupOffset.X + (point.X - _MouseDownPoint.X);
                    popup.VerticalOffset = _popupOffset.Y + (point.Y - _MouseDownPoint.Y);
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            _IsDragMoving = false;
        }

        private void ClosePopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, because the binding exists in CommandBindings only while IsAutoClose is
            // true.
            e.CanExecute = true;
        }

        private void ClosePopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsAutoClose)
            {
                Popup popup = UIHelper.TryFindAncestor<Popup>(this, true);
                if (popup != null)
                {
                    // A Popup that is already closed is left untouched.
                    if (popup.IsOpen)
                    {
                        // DataContext is cleared before closing, so bindings inside the popup lose
                        // their source as it closes.
                        popup.DataContext = null;
                        popup.IsOpen = false;
                    }
                }
                else
                {
                    // The DialogBox is searched only when no Popup ancestor exists; a found but
                    // closed Popup does not fall through to this branch.
                    DialogBox dialogBox = UIHelper.TryFindAncestor<DialogBox>(this, true);
                    if ((dialogBox != null) && (dialogBox.IsOpen))
                    {
                        dialogBox.DataContext = null;
                        dialogBox.IsOpen = false;
                    }
                }
            }
        }

        private static void OnIsAutoCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupTitle title = d as PopupTitle;
            if (title != null)
            {
                // Only a bool new value adds or removes the binding; the callback runs only on an
                // actual change, so true set twice adds it once.
                if ((e.NewValue is bool) == true)
                {
                    if ((bool)e.NewValue == true)
                    {
                        title.CommandBindings.Add(title._closePopupCommandBinding);
                    }
                    else
                    {
                        title.CommandBindings.Remove(title._closePopupCommandBinding);
                    }
                }
            }
        }
    }

}
