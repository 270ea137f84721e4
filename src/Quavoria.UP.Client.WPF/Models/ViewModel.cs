/*
 * Small command host that asks an IWindowFactory to open a window. DoOpenNewWindow passes an empty
 * argument list, so a factory such as MessageWindowFactory falls back to all of its defaults.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.Models
{
    public class ViewModel 
    {
        private readonly IWindowFactory m_windowFactory;
        private ICommand m_openNewWindow;

        public ViewModel(IWindowFactory windowFactory)
        {
            m_windowFactory = windowFactory;
            m_openNewWindow = null;
        }

        public void DoOpenNewWindow()
        {
            SortedList<string, object> arguments = new SortedList<string, object>();

            m_windowFactory.CreateNewWindow(arguments);
        }

        public ICommand OpenNewWindow
        {
            get { return m_openNewWindow; }
        }
    }
}
