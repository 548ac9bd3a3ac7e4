/*
 * Provides a text display that can switch into an edit mode for entering a channel number.
 * Entering edit mode snapshots the current text and blanks it, and the inner TextBox then takes
 * focus with the caret at the end. Only digit and minus keys reach the TextBox. Return or losing
 * focus leaves edit mode and validates the text as an integer of at least -1, raising TextChanged
 * on success or restoring the snapshot otherwise. Escape restores the snapshot without validating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelvoNex
{
    public partial class EditBox : System.Windows.Controls.UserControl
    {
        public delegate void TextChangedHandler(object sender, RoutedEventArgs args);

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditBox),
            new PropertyMetadata(""));
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditBox),
            new PropertyMetadata(true));
        /// <summary>
        /// The change callback lets the instance react when edit mode is switched on from code or
        /// binding.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditBox),
            new PropertyMetadata(false, new PropertyChangedCallback(OnEditModeChanged)));
        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(EditBox),
            new PropertyMetadata("{0}"));

        /// <summary>
        /// Text captured when edit mode starts; Escape and failed validation restore it.
        /// </summary>
        private string oldText;

        public event TextChangedHandler TextChanged;

        public EditBox()
        {
            InitializeComponent();

            // Focusable lets the control receive keyboard focus; a null FocusVisualStyle
            // suppresses the focus rectangle.
            this.Focusable = true;
            this.FocusVisualStyle = null;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        /// <summary>
        /// When not editable, the getter reports false and the setter does nothing, so the stored
        /// value cannot change.
        /// </summary>
        public bool IsInEditMode
        {
            get {
                if (IsEditable)
                    return (bool)GetValue(IsInEditModeProperty);
                else
                    return false;
            }
            set
            {
                if (IsEditable)
                    SetValue(IsInEditModeProperty, value);
            }
        }

        private static void OnEditModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            EditBox eb = o as EditBox;
            eb.EditModeChanged((bool) e.NewValue);
        }

        private void EditModeChanged(bool newValue)
        {
            if (IsEditable)
            {
                // Only entering edit mode clears the text; leaving it keeps whatever was typed for
                // validation.
                if (newValue)
                {
                    oldText = Text;
                    Text = "";
                }
            }
        }

        public string TextFormat
        {
            get { return (String)GetValue(TextFormatProperty); }
            set {
                // An empty format is replaced by "{0}", so FormattedText shows the raw text
                // instead of an empty string.
                if (value == "") value = "{0}";
                SetValue(TextFormatProperty, value);
            }
        }
        public string FormattedText
        {
            get {
                // Example: with TextFormat "Ch {0}" and Text "5", this returns "Ch 5".
                return String.Format(TextFormat, Text);
            }
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.Focus();
            tb.CaretIndex = tb.Text.Length;
        }

        /// <summary>
        /// Losing focus commits the same way Return does.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
            CorrectChannelNumber();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                IsInEditMode = false;

                CorrectChannelNumber();

                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsInEditMode = false;
                Text = oldText;
                e.Handled = true;
            }
            else if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                && e.Key != Key.OemMinus && e.Key != Key.Subtract)
                e.Handled = true;
        }

        /// <summary>
        /// Example: "12" or "-1" raises TextChanged, while "-5", "" or "abc" revert to oldText. The
        /// catch-all also reverts the text if a TextChanged handler throws.
        /// </summary>
        private void CorrectChannelNumber()
        {
            try
            {
                int i = Int32.Parse(Text);

                if (i < -1)
                    throw new Exception();

                if (TextChanged != null)
                    TextChanged(this, new RoutedEventArgs());
            }
            catch
            {
                Text = oldText;
            }
        }
    }
}
