/*
 * A TextBox that rejects typed input unless every character is a digit, by marking the preview
 * text event handled before the base handler runs.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharpSlider
{
    class NumberTextBox : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !m_AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Empty input yields true; Char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        private bool m_AreAllValidNumericChars(string str)
        {
            bool Ret = true;

            int len = str.Length;
            for (int i = 0; i < len; i++)
            {
                Char ch = str[i];
                Ret &= Char.IsDigit(ch);
            }
            return (Ret);
        }
    }
}
