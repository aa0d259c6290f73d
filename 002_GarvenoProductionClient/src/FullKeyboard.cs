/*
 * Provides an on-screen keyboard control whose template buttons edit the text box held in its
 * TextBox property. Character keys run the KeyPress command. KeyPress_Executed then inserts either
 * the command parameter or, when none is set, the character looked up for the source button in
 * ShiftButtons. ShiftButtons is filled from named template parts in OnApplyTemplate, and every
 * ShiftStatus change relabels those buttons through OnShiftStatusChanged; a change before the
 * template is applied relabels nothing. The shift, backspace, cursor, enter and reset buttons are
 * wired up there as well, and each edits the text box directly, doing nothing while TextBox is
 * null.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Keeps its editing state in two places: the ShiftStatus dependency property, which decides
    /// which character each shift-enabled key shows and types, and the shift key's press time,
    /// which decides between one-shot shift and caps lock when the key is released.
    /// </summary>
    public class FullKeyboard : Control
    {
        /// <summary>
        /// Captures the time of the last mouse down on the shift key.
        /// </summary>
        private DateTime? ShiftKeyMouseDownTime = null;

        /// <summary>
        /// Identifies the ShiftStatus dependency property.
        /// </summary>
        public static readonly DependencyProperty ShiftStatusProperty = DependencyProperty.Register(
            "ShiftStatus", typeof(KeyboardShiftStatus), typeof(FullKeyboard), new PropertyMetadata(OnShiftStatusChanged));

        /// <summary>
        /// Identifies the TextBox dependency property.
        /// </summary>
        public static readonly DependencyProperty TextBoxProperty = DependencyProperty.Register(
            "TextBox", typeof(TextBox), typeof(FullKeyboard));

        /// <summary>
        /// Gets or sets the shift status.
        /// </summary>
        /// <value>The shift status.</value>
        public KeyboardShiftStatus ShiftStatus
        {
            get { return (KeyboardShiftStatus)GetValue(ShiftStatusProperty); }
            set { SetValue(ShiftStatusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text box that the keyboard controls.
        /// </summary>
        /// <value>The text box.</value>
        public TextBox TextBox
        {
            // While this is null every editing key does nothing, and the Loaded handler moves the
            // caret to the end only if the text box is already set when the keyboard loads.
            get { return (TextBox)GetValue(TextBoxProperty); }
            set { SetValue(TextBoxProperty, value); }
        }

        /// <summary>
        /// Pairs one template button with the text it types in Normal mode and the text it types in
        /// Shift or Capslock mode; the key's label and its command parameter both come from
        /// whichever of the two is active.
        /// </summary>
        public class KeyShiftInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="T:KeyShiftInfo"/> class.
            /// </summary>
            /// <param name="button">The button.</param>
            /// <param name="character">The character.</param>
            /// <param name="shiftCharacter">The shift character.</param>
            public KeyShiftInfo(Button button, string character, string shiftCharacter)
            {
                Button = button;
                Character = character;
                ShiftCharacter = shiftCharacter;
            }

            /// <summary>
            /// Gets or sets the button.
            /// </summary>
            /// <value>The button.</value>
            public Button Button { get; set; }

            /// <summary>
            /// Gets or sets the character.
            /// </summary>
            /// <value>The character.</value>
            public string Character { get; set; }

            /// <summary>
            /// Gets or sets the shift character.
            /// </summary>
            /// <value>The shift character.</value>
            public string ShiftCharacter { get; set; }
        }

        /// <summary>
        /// Contains the set of shift buttons and their associated characters.
        /// </summary>
        private KeyShiftInfo[] ShiftButtons;

        static FullKeyboard()
        {
            // Points the default style key at this type so the control picks up the template whose
            // named parts OnApplyTemplate looks up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FullKeyboard), new FrameworkPropertyMetadata(typeof(FullKeyboard)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FullKeyboard"/> class.
        /// </summary>
        public FullKeyboard()
        {
            /// Handle to the load event.  This will let the keyboard know that the text
            /// box has been set and loaded.
            Loaded += new RoutedEventHandler(FullKeyboard_Loaded);

            /// Wire up the command binding used by the buttons.
            CommandBindings.Add(new CommandBinding(Commands.KeyPress, KeyPress_Executed));
        }

        /// <summary>
        /// Every lookup here uses the PART_ names. A part missing from the template leaves a null
        /// Button in its ShiftButtons entry, or leaves its handler unattached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            /// Setup the keys that are shift enabled.
            if (Template != null)
                /// Build the list of shift buttons.
                ShiftButtons =
                    new KeyShiftInfo[]
                    {
                        new KeyShiftInfo(GetTemplateChild("PART_Key1") as Button, "1", "!"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key2") as Button, "2", "@"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key3") as Button, "3", "#"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key4") as Button, "4", "$"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key5") as Button, "5", "%"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key6") as Button, "6", "^"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key7") as Button, "7", "&"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key8") as Button, "8", "*"),
                        new KeyShiftInfo(GetTemplateChild("PART_Key9") as Button, "9", "("),
                        new KeyShiftInfo(GetTemplateChild("PART_Key0") as Button, "0", ")"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyA") as Button, "a", "A"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyB") as Button, "b", "B"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyC") as Button, "c", "C"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyD") as Button, "d", "D"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyE") as Button, "e", "E"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyF") as Button, "f", "F"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyG") as Button, "g", "G"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyH") as Button, "h", "H"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyI") as Button, "i", "I"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyJ") as Button, "j", "J"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyK") as Button, "k", "K"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyL") as Button, "l", "L"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyM") as Button, "m", "M"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyN") as Button, "n", "N"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyO") as Button, "o", "O"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyP") as Button, "p", "P"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyQ") as Button, "q", "Q"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyR") as Button, "r", "R"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyS") as Button, "s", "S"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyT") as Button, "t", "T"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyU") as Button, "u", "U"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyV") as Button, "v", "V"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyW") as Button, "w", "W"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyX") as Button, "x", "X"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyY") as Button, "y", "Y"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyZ") as Button, "z", "Z"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeySemicolon") as Button, ";", ":"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyQuote") as Button, "'", "\""),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyComma") as Button, ",", "<"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeyPeriod") as Button, ".", ">"),
                        new KeyShiftInfo(GetTemplateChild("PART_KeySlash") as Button, "/", "?"),
                    };

            #region Hookup mouse events for the shift key so that it supports shift and caps lock modes.

            // Shift listens to preview mouse down and up rather than Click because Shift_MouseUp
            // needs the time between press and release to choose between shift and caps lock.
            Button btnShift = GetTemplateChild("PART_KeyShift") as Button;
            if (btnShift != null)
            {
                btnShift.PreviewMouseDown += new MouseButtonEventHandler(Shift_MouseDown);
                btnShift.PreviewMouseUp += new MouseButtonEventHandler(Shift_MouseUp);
            }

            #endregion

            #region Hookup the backspace mouse events. 

            Button btnBackspace = GetTemplateChild("PART_KeyBackSpace") as Button;
            if (btnBackspace != null)
                btnBackspace.Click += Backspace_Click;

            #endregion

            #region Hookup the cursor key mouse events. 

            // The left and right keys only move the caret and never change the text.
            Button btnLeftCursor = GetTemplateChild("PART_KeyLeft") as Button;
            if (btnLeftCursor != null)
                btnLeftCursor.Click += MoveLeft_Click;

            Button btnRightCursor = GetTemplateChild("PART_KeyRight") as Button;
            if (btnRightCursor != null)
                btnRightCursor.Click += MoveRight_Click;

            #endregion

            #region Hookup the mouse events for the enter key.

            Button btnEnter = GetTemplateChild("PART_KeyEnter") as Button;
            if (btnEnter != null)
                btnEnter.Click += Enter_Click;

            // Reset empties the whole text box, not just the selection.
            Button btnReset = GetTemplateChild("PART_KeyReset") as Button;
            if (btnReset != null)
                btnReset.Click += BtnReset_Click;

            #endregion
        }

        /// <summary>
        /// Handles the Executed event of the KeyPress command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void KeyPress_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A key whose CommandParameter is a string inserts that string as is.
            // OnShiftStatusChanged sets each shift-enabled key's parameter to its current
            // character, so after any shift change the parameter already matches the mode.
            string keyValue = e.Parameter as string;
            if (keyValue != null)
            {
                InsertString(keyValue);
            }
            else
            {
                /// Find the key in the button collection.
                object src = e.OriginalSource;
                // Without a string parameter the character is resolved from the button that raised
                // the command; a button not found in ShiftButtons inserts nothing.
                if (src is Button btn)
                {
                    /// Find the button in the list of shift buttons and insert the character from it based
                    /// on the current shift status.
                    var shift = ShiftButtons.FirstOrDefault(sb => sb.Button == btn);
                    if (shift != null)
                    {
                        // Shift and Capslock both pick ShiftCharacter: for example PART_Key1
                        // inserts "!" in either of those modes and "1" only in Normal.
                        var keyCharacter = ShiftStatus == KeyboardShiftStatus.Normal ? shift.Character : shift.ShiftCharacter;
                        InsertString(keyCharacter);
                    }
                }
            }

            /// Handle turning off shift if it was just a shift and not a caps lock.
            if (ShiftStatus == KeyboardShiftStatus.Shift)
                ShiftStatus = KeyboardShiftStatus.Normal;
        }

        /// <summary>
        /// Inserts the string into the text box.
        /// </summary>
        /// <param name="value">The value.</param>
        private void InsertString(string value)
        {
            // Null or empty input returns before the text box is touched, so caret and selection
            // stay as they were.
            if (String.IsNullOrEmpty(value))
                return;

            /// Insert the provided string into the text box and move the cursor forward by the length of the string.
            if (TextBox != null)
            {
                // Assigning SelectedText replaces whatever is selected, or inserts at the caret
                // when nothing is selected.
                TextBox.SelectedText = value;
                // Advances the caret by the inserted length so the next key lands after this one.
                TextBox.CaretIndex += value.Length;
                // Forces the selection length to zero so the next key is added rather than
                // replacing text.
                TextBox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the shift key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Shift_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the press time; Shift_MouseUp compares it with the release time and then
            // clears it.
            ShiftKeyMouseDownTime = DateTime.Now;
        }

        /// <summary>
        /// Handles the PreviewMouseUp event of the shift key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Shift_MouseUp(object sender, MouseButtonEventArgs e)
        {
            /// The shift key has two modes, enable shift, and caps lock.  Shift turns the shift on for just one
            /// character.  Caps lock is essentially an always shift.  If they hold it down a bit, this is the cue to 
            /// lock shift to caps lock mode.  This is captured here, so if they hold the button down, and bit and
            /// let go it is caps lock... otherwise is single shift mode.
            if (ShiftKeyMouseDownTime != null)
            {
                // A hold longer than 500 ms toggles caps lock: Capslock returns to Normal, and
                // Normal or Shift becomes Capslock. A shorter tap turns Shift or Capslock off, or
                // turns Normal into one-shot Shift. For example, from Normal a 200 ms tap gives
                // Shift and a 700 ms hold gives Capslock.
                if ((DateTime.Now - ShiftKeyMouseDownTime.Value).TotalMilliseconds > 500)
                {
                    if (ShiftStatus == KeyboardShiftStatus.Capslock)
                    {
                        ShiftStatus = KeyboardShiftStatus.Normal;
                    }
                    else
                    {
                        ShiftStatus = KeyboardShiftStatus.Capslock;
                    }
                }
                else if (ShiftStatus != KeyboardShiftStatus.Normal)
                {
                    ShiftStatus = KeyboardShiftStatus.Normal;
                }
                else
                    ShiftStatus = KeyboardShiftStatus.Shift;
            }
            // Clearing the time means a later mouse up with no recorded press on this key changes
            // nothing.
            ShiftKeyMouseDownTime = null;
        }

        /// <summary>
        /// Handles the Click event of the moveLeft key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            // The caret cannot go below index 0, so the left key does nothing at the start of the
            // text.
            if (TextBox != null)
                if (TextBox.CaretIndex > 0)
                    TextBox.CaretIndex--;
        }

        /// <summary>
        /// Handles the Click event of the moveRight key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MoveRight_Click(object sender, RoutedEventArgs e)
        {
            // Stops at Text.Length, the position just after the last character.
            if (TextBox != null)
                if (TextBox.CaretIndex < TextBox.Text.Length)
                    TextBox.CaretIndex++;
        }

        /// <summary>
        /// Handles the Click event of the backspace key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Backspace_Click(object sender, RoutedEventArgs e)
        {
            if (TextBox != null)
            {
                /// Handle backspace, if there is a selection, just remove it.
                /// Otherwise, remove the character just before the cursor.
                if (TextBox.SelectedText != string.Empty)
                {
                    TextBox.SelectedText = string.Empty;
                }
                else if (TextBox.CaretIndex > 0)
                {
                    // The caret is saved before Text is replaced so it can be restored one place
                    // to the left afterward.
                    var caretIndex = TextBox.CaretIndex;

                    // Rebuilds the text without the character just before the caret. For "abcd"
                    // with the caret at 2 the result is "a" + "cd" = "acd", and the caret is
                    // restored to 1, right after "a".
                    TextBox.Text = TextBox.Text.Substring(0, TextBox.CaretIndex - 1) +
                                    TextBox.Text.Substring(TextBox.CaretIndex, TextBox.Text.Length - TextBox.CaretIndex);

                    TextBox.CaretIndex = caretIndex - 1;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the enter key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            // Enter goes through InsertString, so it replaces any selection and advances the caret
            // like a typed character.
            InsertString("\n");
        }

        /// <summary>
        /// Called when [shift status changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnShiftStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every ShiftStatus change, including the return to Normal after a one-shot
            // shift, and relabels every shift-enabled key. It reads ShiftButtons, which is filled
            // only when OnApplyTemplate has run with a template; a key part missing from the
            // template is skipped.
            FullKeyboard kbd = sender as FullKeyboard;
            if(kbd?.ShiftButtons != null)
            {
                for(int i = 0; i < kbd.ShiftButtons.Length; i ++)
                {
                    var keyVal = kbd.ShiftStatus == KeyboardShiftStatus.Normal ? kbd.ShiftButtons[i].Character : kbd.ShiftButtons[i].ShiftCharacter;
                    var button = kbd.ShiftButtons[i].Button;
                    if (button == null)
                        continue;
                    // Parameter and label are set from the same value, so the character shown on a
                    // key is the one KeyPress_Executed inserts for it.
                    button.CommandParameter = keyVal;
                    button.Content = keyVal;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the Reset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Clear removes all text regardless of caret or selection.
            if (TextBox != null)
                TextBox.Clear();
        }

        /// <summary>
        /// Handles the Loaded event of the FullKeyboard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void FullKeyboard_Loaded(object sender, RoutedEventArgs e)
        {
            if (TextBox != null)
            {
                // Places the caret after any existing text on load so the first key press appends
                // to it.
                TextBox.CaretIndex = TextBox.Text.Length;
            }
        }

        /// <summary>
        /// Indicates the various modes a keyboard can be in.
        /// </summary>
        public enum KeyboardShiftStatus
        {
            /// <summary>
            /// Each key types Character.
            /// </summary>
            Normal, 
            /// <summary>
            /// Each key types ShiftCharacter; KeyPress_Executed sets the mode back to Normal after
            /// a single key press.
            /// </summary>
            Shift,
            /// <summary>
            /// Each key types ShiftCharacter until the shift key is held past 500 ms again or
            /// tapped.
            /// </summary>
            Capslock
        }
    }
}
