/*
 * Holds an expected password and checks a candidate against it through the Password setter. An
 * empty or mismatching candidate throws, and a matching one is kept. The getter never returns the
 * stored value. A separate static field is set only through SetStaticPW.
 */
using System;

namespace Quavoria.UP.Mvvm.WPF.Model
{
    public class LoginObject
    {
        public static string pw;

        public LoginObject() { }

        public LoginObject(string inputPW)
        {
            this.password = inputPW;
        }

        private string password;
        public string Password
        {
            get { return ""; }

            set 
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ApplicationException("Password not specified!");
                }
                else if (value.Equals(this.password) == true)
                {
                    this.password = value;
                }
                else
                {
                    throw new ApplicationException("Wrong password!");
                }
            }
        }

        public static void SetStaticPW(string inputPW)
        {
            pw = inputPW;
        }
    }
}
