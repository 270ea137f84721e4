/*
 * WPF binding that converts values with the culture AppWorkspace had selected when the binding was
 * created.
 */
using System.Windows.Data;
using Quavoria.UP.Client.App.Models;
namespace Quavoria.UP.Client.App.Models
{
    public class CurrentLanguageBinding : Binding
    {
        public CurrentLanguageBinding(string path) : base(path)
        {
            this.ConverterCulture = AppWorkspace.SelectedCulture;
        }
    }
}
