/*
 * Numeric keypad dialog that keeps the typed text in ValueText as a string and turns it back into
 * the number Value only when OK is pressed. Setting Value, whether by the caller before showing or
 * on acceptance, rewrites ValueText through OnPropertyChanged, so the keypad text always starts
 * from the current number. OK parses the text and applies the optional ValueValidation predicate.
 * On success it stores the number and closes with DialogResult true; on failure it stays open and
 * shows ErrorMessage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// NumericKeyboardDialog.xaml 的交互逻辑
    /// </summary>
    public partial class NumericKeyboardDialog : Window
    {
        #region Dependency Properties

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(NumericKeyboardDialog));

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(
            nameof(ErrorMessage),
            typeof(string),
            typeof(NumericKeyboardDialog));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value),
            typeof(double),
            typeof(NumericKeyboardDialog));

        public static readonly DependencyProperty ValueTextProperty = DependencyProperty.Register(
            nameof(ValueText),
            typeof(string),
            typeof(NumericKeyboardDialog));

        #endregion Dependency Properties

        public NumericKeyboardDialog()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string ValueText
        {
            get { return (string)GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        /// <summary>
        /// Optional rule on the parsed number; when null, any parsable number is accepted, and when
        /// it returns false the dialog stays open with the error message.
        /// </summary>
        public Func<double, bool> ValueValidation { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ValueProperty)
            {
                // The general format drops trailing zeros, so 12.5 shows as "12.5" and 3.0 as "3";
                // 15 digits keep binary noise out, so 0.1 shows as "0.1".
                ValueText = Value.ToString("G15");
            }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            double parsedValue;
            // TryParse returns false for null or empty text, so an empty keypad falls through to
            // the error message.
            if (double.TryParse(ValueText, out parsedValue))
            {
                if (ValueValidation == null || ValueValidation.Invoke(parsedValue))
                {
                    // Assigning Value fires OnPropertyChanged, which rewrites ValueText in
                    // normalized form, so typed "007" is shown as "7".
                    Value = parsedValue;
                    DialogResult = true;
                    Close();
                    return;
                }
            }
            // Reached both when the text does not parse and when ValueValidation rejects the
            // number.
            ErrorMessage = "Invalid Value.";
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
