/*
 * On-screen text keyboard dialog. The edited string lives in Text, Message carries a prompt, and
 * ReferringWindow holds a window reference supplied by the caller. Accept closes with DialogResult
 * true only when the optional ValueValidation predicate is absent or approves Text. Otherwise the
 * dialog stays open and shows no error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.Dialogs
{
    public partial class ScreenKeyboardDialog : Window
    {
        #region Dependency Properties

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(ScreenKeyboardDialog));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(ScreenKeyboardDialog));

        public static readonly DependencyProperty ReferringWindowProperty = DependencyProperty.Register(
            nameof(ReferringWindow),
            typeof(Window),
            typeof(ScreenKeyboardDialog));

        #endregion Dependency Properties

        public ScreenKeyboardDialog()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public Window ReferringWindow
        {
            get { return (Window)GetValue(ReferringWindowProperty); }
            set { SetValue(ReferringWindowProperty, value); }
        }

        /// <summary>
        /// When null, any text is accepted, including null or empty text.
        /// </summary>
        public Func<string, bool> ValueValidation { get; set; }

        private void Accept_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A rejected value leaves the dialog open without any message, so the predicate itself
            // must tell the operator why.
            if(ValueValidation == null || ValueValidation(Text))
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
