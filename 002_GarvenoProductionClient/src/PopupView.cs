/*
 * Defines attached properties that a view sets on itself to say how it should appear as a popup:
 * whether it stays open, and its margin and horizontal and vertical alignment. Each property has a
 * static Get/Set pair named after it, which is the pattern XAML needs to accept it as an attached
 * property. Unset values fall back to the defaults given at registration.
 */
using System.Windows;

namespace Garveno.ProductionClient
{
    public static class PopupView
    {
        /// <summary>
        /// StaysOpen defaults to false, so a view that never sets it reads as not staying open.
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.RegisterAttached(
            "StaysOpen", typeof(bool), typeof(PopupView), new PropertyMetadata(false));

        /// <summary>
        /// Registered with no metadata, so the default is a Thickness with all four sides zero.
        /// </summary>
        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(PopupView));

        /// <summary>
        /// Both alignments default to Center, so an unset view is centred.
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.RegisterAttached(nameof(HorizontalAlignment), typeof(HorizontalAlignment), typeof(PopupView), new PropertyMetadata(HorizontalAlignment.Center));

        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.RegisterAttached(nameof(VerticalAlignment), typeof(VerticalAlignment), typeof(PopupView), new PropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// These accessors only read and write the attached value on the given object; they do no
        /// validation.
        /// </summary>
        public static bool GetStaysOpen(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(StaysOpenProperty);
        }

        public static void SetStaysOpen(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(StaysOpenProperty, value);
        }

        public static Thickness GetMargin(DependencyObject dependencyObject)
        {
            return (Thickness)dependencyObject.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject dependencyObject, Thickness value)
        {
            dependencyObject.SetValue(MarginProperty, value);
        }

        public static HorizontalAlignment GetHorizontalAlignment(DependencyObject dependencyObject)
        {
            return (HorizontalAlignment)dependencyObject.GetValue(HorizontalAlignmentProperty);
        }

        public static void SetHorizontalAlignment(DependencyObject dependencyObject, HorizontalAlignment value)
        {
            dependencyObject.SetValue(HorizontalAlignmentProperty, value);
        }

        public static VerticalAlignment GetVerticalAlignment(DependencyObject dependencyObject)
        {
            return (VerticalAlignment)dependencyObject.GetValue(VerticalAlignmentProperty);
        }

        public static void SetVerticalAlignment(DependencyObject dependencyObject, VerticalAlignment value)
        {
            dependencyObject.SetValue(VerticalAlignmentProperty, value);
        }
    }
}
