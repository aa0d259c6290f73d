using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Helpers for the views: the waiting overlay, tree searches and touch-friendly row selection.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Covers the target (for a window, its content) with a WaitingAdorner known by name; a
        /// cancel handler also allows cancelling.
        /// </summary>
        public static WaitingAdorner ShowWaiting(UIElement target, string message, string name, RoutedEventHandler onCancel)
        {
            return ShowWaiting(target, new ShowWaitingArgs { Name = name, Message = message, AllowCancel = onCancel != null, CancelHandler = onCancel });
        }

        public static WaitingAdorner ShowWaiting(UIElement target, ShowWaitingArgs args)
        {
            var element = GetAdornedElement(target);
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null) return null;

            var adorner = new WaitingAdorner(element) { Tag = args.Name, Message = args.Message, AllowCancel = args.AllowCancel };
            if (args.CancelHandler != null)
                adorner.Cancel += args.CancelHandler;
            layer.Add(adorner);
            return adorner;
        }

        /// <summary>
        /// Removes the overlays of that name from the target.
        /// </summary>
        public static void HideWaiting(UIElement target, string name)
        {
            var element = GetAdornedElement(target);
            var layer = AdornerLayer.GetAdornerLayer(element);
            var adorners = layer?.GetAdorners(element);
            if (adorners == null) return;
            foreach (var adorner in adorners.OfType<WaitingAdorner>().Where(a => Equals(a.Tag, name)))
                layer.Remove(adorner);
        }

        private static UIElement GetAdornedElement(UIElement target)
        {
            // A window has no adorner layer above itself; its content lies under one.
            return (target as Window)?.Content as UIElement ?? target;
        }

        /// <summary>
        /// Finds the nearest ancestor of type T. With logicalTree the logical parent is taken first,
        /// which leads out of a Popup or DialogBox to the box itself; the visual parent is taken
        /// where there is none.
        /// </summary>
        public static T TryFindAncestor<T>(DependencyObject child, bool logicalTree) where T : DependencyObject
        {
            var current = GetParent(child, logicalTree);
            while (current != null)
            {
                if (current is T found)
                    return found;
                current = GetParent(current, logicalTree);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject d, bool logicalTree)
        {
            var parent = logicalTree ? LogicalTreeHelper.GetParent(d) : null;
            if (parent == null && (d is Visual || d is Visual3D))
                parent = VisualTreeHelper.GetParent(d);
            if (parent == null && d is FrameworkContentElement fce)
                parent = fce.Parent;
            return parent;
        }

        /// <summary>
        /// For a DataGridRow's PreviewMouseDown: on a touch screen a tap toggles the row's selection
        /// as Ctrl+click does, so several rows can be chosen without a keyboard. Taps on a button or
        /// check box in the row are left to it.
        /// </summary>
        public static void DataGridRowPreviewMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGridRow row) || e.ChangedButton != MouseButton.Left)
                return;

            for (var d = e.OriginalSource as DependencyObject; d != null && d != row; d = GetParent(d, false))
            {
                if (d is ButtonBase) return;
            }

            var grid = TryFindAncestor<DataGrid>(row, false);
            if (grid != null && grid.SelectionMode == DataGridSelectionMode.Extended)
            {
                row.IsSelected = !row.IsSelected;
                e.Handled = true;
            }
        }
    }
}
