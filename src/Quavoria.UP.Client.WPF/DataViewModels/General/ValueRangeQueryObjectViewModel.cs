/*
 * Binds the From and To bounds of a ValueRangeQueryObject, which are held as untyped objects. Each
 * bound is written through to the model with a change notification when it changes. FilterValue
 * summarises the range as "From - To" only when both bounds are set and neither reads as zero.
 */
using Quavoria.UP.Base.Models;
using System.ComponentModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ValueRangeQueryObjectViewModel : QueryObjectViewModel
    {
        protected ValueRangeQueryObject valueRangeQueryObject { get { return (ValueRangeQueryObject)_queryObject; } }

        public ValueRangeQueryObjectViewModel(ValueRangeQueryObject valueRangeQueryObject) 
            : base(valueRangeQueryObject)
        {

        }

        public object From
        {
            get { return valueRangeQueryObject.From; }
            set
            {
                // == on object compares references, so a new boxed value equal to the current one
                // still counts as a change. For example, setting From to another boxed 5 while it
                // holds 5 writes it again and raises "From".
                if (value == valueRangeQueryObject.From)
                    return;
                valueRangeQueryObject.From = value;
                OnPropertyChanged("From");
            }
        }

        public object To
        {
            get { return valueRangeQueryObject.To; }
            set
            {
                if (value == valueRangeQueryObject.To)
                    return;
                valueRangeQueryObject.To = value;
                OnPropertyChanged("To");
            }
        }

        public override string FilterValue
        {
            get
            {
                // Both bounds must be non-null, non-empty as text, and not the text "0". For
                // example, 10 and 20 give "10 - 20", while 0 and 20, or 10 and null, give "".
                if (From != null && To != null &&
                    !string.IsNullOrEmpty(From.ToString()) && !string.IsNullOrEmpty(To.ToString()) &&
                    From.ToString() != "0" && To.ToString() != "0")
                {
                    return From.ToString() + " - " + To.ToString();
                }
                return "";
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
