/*
 * Shows a message and a text box bound to a LoginObject that is built from the expected password.
 * The OK button and the Return key do the same thing. Each pushes the typed text into that object.
 * If the binding reports no error, it sets boolLogin and closes the window; otherwise a message
 * box asks the user to retry.
 */
using Quavoria.UP.Mvvm.WPF.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Quavoria.UP.Mvvm.WPF.View
{
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Stays false unless a password passed the check, so closing the window any other way
        /// leaves it false.
        /// </summary>
        public bool boolLogin = false;

        public LoginWindow()
        {
            InitializeComponent();
        }

        public LoginWindow(string msg, string pw)
        {
            InitializeComponent();

            this.txbMsg.Text = msg;
            this.txbPw.DataContext = new LoginObject(pw);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var pwBinding = this.txbPw.GetBindingExpression(TextBox.TextProperty);
            // Forces the bound setter to run now, so HasError reflects this attempt before the
            // window decides to close.
            pwBinding.UpdateSource();

            if (pwBinding.HasError)
            {
                MessageBox.Show("Invalid password. Please try again.");
                return;
            }

            this.boolLogin = true;
            this.Close();
        }

        private void txbPw_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var pwBinding = this.txbPw.GetBindingExpression(TextBox.TextProperty);
                pwBinding.UpdateSource();

                if (pwBinding.HasError)
                {
                    MessageBox.Show("Invalid password. Please try again.");
                    return;
                }

                this.boolLogin = true;
                this.Close();
            }
        }
    }
}
