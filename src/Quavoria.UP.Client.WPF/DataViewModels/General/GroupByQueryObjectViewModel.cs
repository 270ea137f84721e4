/*
 * Exposes the two string settings of a GroupByQueryObject, GroupByTarget and GroupBy, to bindings.
 * Each setter writes through to the model and raises a change notification only when the value
 * differs. RestoreSettings does nothing, UpdateLanguage only defers to the base, and the attach
 * and detach overrides add or remove handlers on this view model's PropertyChanged event.
 */
using Quavoria.UP.Base.Models;
using System.ComponentModel;
using System.Linq;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class GroupByQueryObjectViewModel : QueryObjectViewModel
    {
        protected GroupByQueryObject groupByQueryObject { get { return (GroupByQueryObject)_queryObject; } }

        public GroupByQueryObjectViewModel(GroupByQueryObject groupByQueryObject) 
            : base(groupByQueryObject)
        {
        }

        public string GroupByTarget
        {
            get { return groupByQueryObject.GroupByTarget; }
            set
            {
                // String == is an ordinal comparison, so a change in letter case alone counts as a
                // change and is written through.
                if (value == groupByQueryObject.GroupByTarget)
                    return;
                groupByQueryObject.GroupByTarget = value;
                OnPropertyChanged("GroupByTarget");
            }
        }

        public string GroupBy
        {
            get { return groupByQueryObject.GroupBy; }
            set
            {
                if (value == groupByQueryObject.GroupBy)
                    return;
                groupByQueryObject.GroupBy = value;
                OnPropertyChanged("GroupBy");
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
