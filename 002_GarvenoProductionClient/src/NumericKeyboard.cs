/*
 * An on-screen number pad that edits the TextBox it is pointed at through two routed commands
 * bound on the control itself. CharacterInput appends the command parameter's text, and Backspace
 * removes text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
	public class NumericKeyboard : Control
	{
		public static readonly DependencyProperty TextBoxProperty =
			DependencyProperty.Register("TextBox",
				typeof(TextBox),
				typeof(NumericKeyboard));
		public static readonly RoutedUICommand CharacterInput = new RoutedUICommand("CharacterInput", "CharacterInput", typeof(NumericKeyboard));
		public static readonly RoutedUICommand Backspace = new RoutedUICommand("Backspace", "Backspace", typeof(NumericKeyboard));

		static NumericKeyboard()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericKeyboard), new FrameworkPropertyMetadata(typeof(NumericKeyboard)));
		}

		public NumericKeyboard()
		{
			this.CommandBindings.Add(new CommandBinding(
				CharacterInput,
				CharacterInput_Executed,
				CharacterInput_CanExecute)
				);
			this.CommandBindings.Add(new CommandBinding(
				Backspace,
				Backspace_Executed,
				Backspace_CanExecute)
				);
		}

		public TextBox TextBox
        {
			get { return (TextBox)GetValue(TextBoxProperty); }
			set { SetValue(TextBoxProperty, value); }
		}

        #region Commands

		private void Backspace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.TextBox != null && !String.IsNullOrEmpty(this.TextBox.Text);
		}
		/// <summary>
		/// Removes the selection if there is one, else the last character; a single remaining
		/// character becomes "0" rather than an empty box, so "125" becomes "12" and "7" becomes
		/// "0".
		/// </summary>
		private void Backspace_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var txt = this.TextBox;
			if (txt != null)
			{
				if (!String.IsNullOrEmpty(txt.SelectedText))
					txt.SelectedText = "";
				else
				{
					var text = txt.Text;
					if (text != null && !String.IsNullOrEmpty(text))
					{
						if (text.Length > 1)
						{
                            txt.Select(text.Length - 1, 1);
							txt.SelectedText = "";
						}
						else
						{
							txt.SelectAll();
							txt.SelectedText = "0";
						}
					}
				}
			}
		}

		/// <summary>
		/// Always enabled, even with no TextBox; CharacterInput_Executed then does nothing when the
		/// TextBox or the parameter is null.
		/// </summary>
		private void CharacterInput_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
			e.CanExecute = true;
        }
		private void CharacterInput_Executed(object sender, ExecutedRoutedEventArgs e)
        {
			var param = e.Parameter;
			if (param != null)
            {
				var paramString = param.ToString();
				var txt = this.TextBox;
				if (txt != null) 
				{
                    // AppendText adds at the end regardless of caret position or selection, so
                    // pressing 5 on "12" always gives "125".
                    txt.AppendText(paramString);
                }
            }
        }

        #endregion
    }
}
