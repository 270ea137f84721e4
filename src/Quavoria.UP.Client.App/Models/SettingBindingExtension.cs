/*
 * WPF binding whose source is the application's default Settings and which writes edits back
 * two-way; both constructors apply this, with the path coming from the argument or a later Path
 * assignment.
 */
using Quavoria.UP.Client.App.LangResources;
using Quavoria.UP.Client.App.Properties;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Quavoria.UP.Client.App.Models
{
    public class SettingBindingExtension : Binding
    {
        public SettingBindingExtension()
        {
            Initialize();
        }
        
        public SettingBindingExtension(string path) : base(path)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.Source = Settings.Default;
            this.Mode = BindingMode.TwoWay;
        }
    }
}
