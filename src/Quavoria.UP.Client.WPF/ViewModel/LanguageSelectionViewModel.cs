/*
 * Offers the values of the Language enum as localized items and keeps the chosen one in a
 * LanguageSelectionModel. Selecting an item writes its enum name to the model, broadcasts a
 * LanguageChanged message through ApplicationCallback and serializes the model, but only when the
 * name differs from what the model already holds. The constructor builds the items by reflection
 * and preselects the stored language, falling back to the first item. ShowInfoNote shows a
 * one-time automated-translation notice for the language codes listed in LanguageSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Quavoria.UP.Client.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.Project;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class LanguageSelectionViewModel : ViewModelBase
    {
        #region Private Fields

        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        private LocalizedEnumWrapperViewModel selectedEnum;
        private readonly IWindowFactory messageWindowFactory;

        #endregion Private Fields

        #region Public Fields

        public readonly LanguageSelectionModel LanguageSelection;                

        #endregion Public Fields

        #region Public Properties

        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get { return enumValues; }
            set
            {
                enumValues = value;
                OnPropertyChanged(nameof(EnumValues), false);
            }
        }

        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get
            {
                return selectedEnum;
            }
            set
            {
                selectedEnum = value;
                // The value must not be null, because its EnumName is read first. Selection and
                // persistence happen here, before the notification is raised.
                SetSelectedLanguage(selectedEnum.EnumName);
                OnPropertyChanged(nameof(SelectedEnum), false);
            }
        }
        /// <summary>
        /// False means the automated-translation note has not yet been shown for that code on this
        /// instance; codes that are not in the list never get the note.
        /// </summary>
        public SortedList<string, bool> LanguageSet { get; set; } = new SortedList<string, bool>()
        {
            { "es" ,false },
            { "it" ,false },
            { "pt", false },
            { "cs", false },
            { "zh", false },
            { "ko", false },
            { "hu", false },
            { "sk", false }
        };
        List<string> Languages;

        #endregion Public Properties

        #region Public Constructors

        public LanguageSelectionViewModel(LanguageSelectionModel languageSelection, List<string> languages)
        {
            LanguageSelection = languageSelection;
            
            Languages = languages;
            EnumValues = GetEnumValues();
            
            // When the stored language matches an item, SetSelectedLanguage finds no change, and
            // nothing is broadcast or saved. Otherwise the first item is chosen, and that change
            // is broadcast and serialized.
            SetSelectedEnum(LanguageSelection.SelectedLanguage);
            messageWindowFactory = new MessageWindowFactory();
        }

        #endregion Public Constructors

        #region Public Methods

        public void UpdateLanguage()
        {
            foreach (LocalizedEnumWrapperViewModel item in EnumValues)
            {
                item.UpdateLanguage();
            }
        }

        public void ShowInfoNote(string langCode)
        {
            // Example: ShowInfoNote("it") shows the note and sets the entry to true, so a second
            // call does nothing. ShowInfoNote("en") does nothing because "en" is not a key.
            if (LanguageSet.ContainsKey(langCode) && !LanguageSet[langCode])
            {
                string translateMsg = LangResources.LangResources.General_AutomatedTranslation;
                SortedList<string, object> messageInfo = new SortedList<string, object>
                {
                    { "Msg", translateMsg },
                    { "MsgType", UiMessage.eType.Info },
                    { "MsgBoxType", Base.Models.MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(messageInfo);

                LanguageSet[langCode] = true;
            }
        }
        #endregion Public Methods

        #region Private Methods

        private void SetSelectedEnum(string selectedLanguage)
        {
            if (EnumValues.Any(i => i.EnumName == selectedLanguage))
            {
                SelectedEnum = EnumValues.Where(i => i.EnumName == selectedLanguage).First();
            }
            else if (EnumValues.Count > 0)
            {
                SelectedEnum = EnumValues.First();                
            }
        }

        private void SetSelectedLanguage(string selectedLanguage)
        {
            if (this.LanguageSelection.SelectedLanguage == selectedLanguage) { return; }
            this.LanguageSelection.SelectedLanguage = selectedLanguage;

            // The broadcast comes before serialization, so listeners have already seen the new
            // language by the time Serialize runs.
            ApplicationCallback.CallDelegates(SystemMessage.LanguageChanged.ToString(), selectedLanguage);
            LanguageSelection.Serialize();
        }

        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> vms = new ObservableCollection<LocalizedEnumWrapperViewModel>();

            Array enumValues = null;
            string languageEnumName = "Language";
            // Resolves the enum by assembly-qualified name, so the type must live in the
            // Quavoria.UP.Base assembly under the Quavoria.UP.Base.Models namespace.
            System.Type languageEnum = System.Type.GetType($"Quavoria.UP.Base.Models." + languageEnumName + ", Quavoria.UP.Base");
            if (languageEnum != null)
            {
                enumValues = Enum.GetValues(languageEnum);
            }

            string languageId = "Enum_Language";

            foreach (var val in enumValues)
            {
                // Each value becomes a wrapper with base name "Language" and resource key
                // "Enum_Language." plus the value name, so a member named X gets the key
                // "Enum_Language.X".
                vms.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(val.ToString(), languageEnumName, languageId + "." + val.ToString())));
            }
            return vms;
        }

        #endregion Private Methods
    }
}
