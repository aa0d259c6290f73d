using System.Windows;
using System.Windows.Controls;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// A box shown over the window's content while IsOpen is true; a PopupTitle inside closes it.
    /// </summary>
    public class DialogBox : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogBox),
            new PropertyMetadata(false, (d, e) => ((DialogBox)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public DialogBox()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }
}
