/*
 * Wraps a BooleanQueryObject for binding and exposes its IsTrue and IsFalse flags, writing each
 * through to the model and raising a change notification only when the value changes. Setting
 * either flag to true clears the other, so these setters allow at most one flag to be true, though
 * both can be false. The filter editor's labels come from a localized resource keyed by the target
 * and fall back to general True/False texts. UpdateLanguage re-raises both labels so that bound
 * text refreshes after a language switch.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using System.ComponentModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class BooleanQueryObjectViewModel : QueryObjectViewModel
    {
        /// <summary>
        /// Casts the base's _queryObject. The constructor passes a BooleanQueryObject, so the cast
        /// holds for instances built here.
        /// </summary>
        protected BooleanQueryObject booleanQueryObject { get { return (BooleanQueryObject)_queryObject; } }

        public BooleanQueryObjectViewModel(BooleanQueryObject booleanQueryObject) 
            : base(booleanQueryObject)
        {
        }

        public bool IsTrue
        {
            get { return booleanQueryObject.IsTrue; }
            set
            {
                if (value == booleanQueryObject.IsTrue)
                    return;
                booleanQueryObject.IsTrue = value;
                // Clearing IsFalse goes through its setter, which raises "IsFalse" itself. That
                // setter receives false, so its own clearing branch is skipped and the two setters
                // do not recurse.
                if (value && IsFalse)
                    IsFalse = false;
                OnPropertyChanged("IsTrue");
            }
        }

        public bool IsFalse
        {
            get { return booleanQueryObject.IsFalse; }
            set
            {
                if (value == booleanQueryObject.IsFalse)
                    return;
                booleanQueryObject.IsFalse = value;
                if (value && IsTrue) 
                    IsTrue = false;
                OnPropertyChanged("IsFalse");
            }
        }

        //for filter editor
        public string LabelTrue
        {
            get
            {
                // For example, target X gives the key "ResDict_QueryObjects_X_IsTrue". If the
                // lookup returns null or an empty string, the general True text is used instead.
                string retVal = Utility.GetLocalizedString("ResDict_QueryObjects_" + Target.ToString() + "_IsTrue");
                if (string.IsNullOrEmpty(retVal))
                    retVal = LangResources.LangResources.General_True;
                return retVal;
            }
        }

        //for filter editor
        public string LabelFalse
        {
            get
            {
                string retVal = Utility.GetLocalizedString("ResDict_QueryObjects_" + Target.ToString() + "_IsFalse");
                if (string.IsNullOrEmpty(retVal))
                    retVal = LangResources.LangResources.General_False;
                return retVal;
            }
        }

        public override void RestoreSettings()
        {
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();
            // Both labels are computed on every read, so announcing them makes bindings fetch them
            // again in the new language.
            OnPropertyChanged("LabelTrue");
            OnPropertyChanged("LabelFalse");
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
