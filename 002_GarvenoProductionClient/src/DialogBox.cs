using System.Windows;
using System.Windows.Controls;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// A box over the window's content that a PopupTitle inside closes by clearing IsOpen, where
    /// no popup holds the title. Nothing in the program creates one.
    /// </summary>
    public class DialogBox : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogBox));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }
}
