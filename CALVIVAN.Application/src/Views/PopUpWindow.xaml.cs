/*
 * Collects a code through six text boxes: each box's text-changed handler checks the box's text
 * against a digits-only pattern and either moves focus to the next box or clears the box. GetCode
 * then joins the six boxes' texts in order. Both button handlers simply close the window, one of
 * them through an overridable cancel hook.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace CALVIVAN.Application.Views
{
    /// <summary>
    /// Interaction logic for PopUpWindow.xaml
    /// </summary>
    public partial class PopUpWindow : Window
    {
        /// <summary>
        /// Matches only non-empty strings of ASCII digits, so "7" and "42" pass, while "4a" and the
        /// empty string do not.
        /// </summary>
        Regex regex = new Regex("^[0-9]+$");
        public PopUpWindow()
        {
            InitializeComponent();
            Text1.Focus();
        }

        

        public string GetCode()
        {
            // The texts are joined in box order with no separator, so empty boxes only shorten the
            // result; for example "1", "", "3" and three empty boxes give "13".
            string code = Text1.Text + Text2.Text + Text3.Text + Text4.Text + Text5.Text + Text6.Text;
            return code;
        }
                
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.OnCancelClick();
        }

        /// <summary>
        /// Subclasses can override this to change what cancelling does; by default it only closes
        /// the window.
        /// </summary>
        protected virtual void OnCancelClick()
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Text1_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            // All-digit text moves focus to the next box. Any other text, such as a pasted "1a" or
            // the empty text left after deleting, clears this box and focus stays here.
            if (regex.IsMatch(text))
            {
                Text2.Focus();
            }
            else
            {
                Text1.Clear();
            }

        }

        private void Text2_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            if (regex.IsMatch(text))
            {
                Text3.Focus();
            }
            else
            {
                Text2.Clear();
            }
        }

        private void Text3_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            if (regex.IsMatch(text))
            {
                Text4.Focus();
            }
            else
            {
                Text3.Clear();
            }
        }

        private void Text4_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            if (regex.IsMatch(text))
            {
                Text5.Focus();
            }
            else
            {
                Text4.Clear();
            }
        }

        private void Text5_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            if (regex.IsMatch(text))
            {
                Text6.Focus();
            }
            else
            {
                Text5.Clear();
            }
        }

        private void Text6_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = ((TextBox)sender).Text;
            // As the last box, it has nowhere to move focus on, so valid digits leave focus in
            // place and only non-digit text is acted on.
            if (regex.IsMatch(text))
            {
                
            }
            else
            {
                Text6.Clear();
            }
        }
    }
}
