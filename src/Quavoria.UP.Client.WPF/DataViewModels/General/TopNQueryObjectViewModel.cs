/*
 * Binds the settings of a TopNQueryObject: the target, the count N, the proxy flag, the order-by
 * field and the sort direction. Each setting is written through to the model with a notification
 * only when it changes. UseAsProxyReverse is the negation of UseAsProxy, for bindings that need
 * the opposite sense, and both read and write the one model flag. IsActive is overridden so that
 * activating also expands the menu and gives a zero N a default of 100, while deactivating
 * collapses the menu.
 */
using Quavoria.UP.Base.Models;
using System.ComponentModel;
using System.Linq;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class TopNQueryObjectViewModel : QueryObjectViewModel
    {
        protected TopNQueryObject topNQueryObject { get { return (TopNQueryObject)_queryObject; } }

        public TopNQueryObjectViewModel(TopNQueryObject topNQueryObject) 
            : base(topNQueryObject)
        {

        }

        public string TopNTarget
        {
            get { return topNQueryObject.TopNTarget; }
            set
            {
                if (value == topNQueryObject.TopNTarget)
                    return;
                topNQueryObject.TopNTarget = value;
                OnPropertyChanged("TopNTarget");
            }
        }

        public int N
        {
            get { return topNQueryObject.N; }
            set
            {
                if (value == topNQueryObject.N)
                    return;
                topNQueryObject.N = value;
                OnPropertyChanged("N");
            }
        }

        public bool UseAsProxy
        {
            get { return topNQueryObject.UseAsProxy; }
            set
            {
                if (value == topNQueryObject.UseAsProxy)
                    return;
                topNQueryObject.UseAsProxy = value;
                OnPropertyChanged("UseAsProxy");
                // The inverse property has no storage of its own, so it has to be announced
                // whenever the shared flag changes.
                OnPropertyChanged("UseAsProxyReverse");
            }
        }

        public bool UseAsProxyReverse
        {
            get { return !topNQueryObject.UseAsProxy; }
            set
            {
                if (value == !topNQueryObject.UseAsProxy)
                    return;
                // Writing goes through UseAsProxy so that only one model flag exists. For example,
                // setting this to true stores UseAsProxy = false, and that setter already raises
                // both notifications.
                UseAsProxy = !value;
                OnPropertyChanged("UseAsProxyReverse");
            }
        }

        public string OrderBy
        {
            get { return topNQueryObject.OrderBy; }
            set
            {
                if (value == topNQueryObject.OrderBy)
                    return;
                topNQueryObject.OrderBy = value;
                OnPropertyChanged("OrderBy");
            }
        }

        public ListSortDirection SortDirection
        {
            get { return topNQueryObject.SortDirection; }
            set
            {
                if (value == topNQueryObject.SortDirection)
                    return;
                topNQueryObject.SortDirection = value;
                OnPropertyChanged("SortDirection");
            }
        }

        public override bool IsActive
        {
            get { return _queryObject.IsActive; }
            set
            {
                if (value == _queryObject.IsActive)
                    return;
                _queryObject.IsActive = value;

                // IsMenuExpanded mirrors the new active state: activating expands the menu and
                // deactivating collapses it.
                if (value) IsMenuExpanded = true;
                else IsMenuExpanded = false;
                
                // For example, activating with N at 0 sets N to 100 through its setter, which
                // raises "N". A nonzero N is kept, and deactivating never changes N.
                if (value && N == 0)
                    N = 100;
                OnPropertyChanged("IsActive");
            }
        }

        public override void RestoreSettings()
        {
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();
        }

        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged += eventHandler;
        }

        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged -= eventHandler;
        }
    }
}
