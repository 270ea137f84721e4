/*
 * Presents an SvalStatDistParameters object for editing in WPF. Each parameter property writes
 * through to the wrapped object and raises a change notice only when the value differs.
 * Construction runs Initialize, which builds localized lists for the distribution axis and model
 * enums, selects the entries that match the stored values, and fills a list of named WPF colours.
 * Choosing an entry in either list parses its EnumName back into the matching enum property, so
 * the selectors and the parameters stay in step. UpdateLanguage refreshes the enum captions after
 * a language change.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ViewModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb {
    public class SvalStatDistParametersViewModel : ViewModelBase {
        /**************************** Fields ****************************/
        private readonly SvalStatDistParameters _parameters;

        /// <summary>
        /// Wrapped enum values offered as choices. Each wrapper carries the enum member name and a
        /// localization key, both built in GetEnumValues.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> disModelEnumValues;
        private LocalizedEnumWrapperViewModel selectedDisModelEnum;

        private ObservableCollection<LocalizedEnumWrapperViewModel> disAxisEnumValues;
        private LocalizedEnumWrapperViewModel selectedDisAxisEnum;

        /// <summary>
        /// Every named colour of System.Windows.Media.Colors, with its hex code, as filled in
        /// Initialize.
        /// </summary>
        private List<CustomColor> colors;

        /// <summary>
        /// Held only in the view model, not in the wrapped parameters.
        /// </summary>
        private bool isSelected;
        private bool isEnabled;


        /**************************** Properties ****************************/

        #region Parameters

        public CustomColor CDFColor {
            get { return _parameters.CDFColor; }
            set {
                if (value == _parameters.CDFColor) return;
                _parameters.CDFColor = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLimit {
            get { return _parameters.ShowLimit; }
            set {
                if (value == _parameters.ShowLimit) return;
                _parameters.ShowLimit = value;
                OnPropertyChanged();
            }
        }

        public CustomColor LimitColor {
            get { return _parameters.LimitColor; }
            set {
                if (value == _parameters.LimitColor) return;
                _parameters.LimitColor = value;
                OnPropertyChanged();
            }
        }

        public float DisCDFYMax {
            get { return _parameters.DisCDFYMax; }
            set {
                // Floats are compared exactly, so a value that differs only in the last bit is
                // stored and announced. NaN never equals itself, so assigning NaN always raises
                // the notice.
                if (value == _parameters.DisCDFYMax) return;
                _parameters.DisCDFYMax = value;
                OnPropertyChanged();
            }
        }

        public float DisCDFYMin {
            get { return _parameters.DisCDFYMin; }
            set {
                if (value == _parameters.DisCDFYMin) return;
                _parameters.DisCDFYMin = value;
                OnPropertyChanged();
            }
        }

        public int DisNrBins {
            get { return _parameters.DisNrBins; }
            set {
                if (value == _parameters.DisNrBins) return;
                _parameters.DisNrBins = value;
                OnPropertyChanged();
            }
        }

        public TimeSeriesDistributionAxis DistributionAxisType {
            get { return _parameters.DistributionAxisType; }
            set {
                if (value == _parameters.DistributionAxisType) return;
                _parameters.DistributionAxisType = value;
                OnPropertyChanged();
            }
        }

        public bool DistributionHidden {
            get { return _parameters.DistributionHidden; }
            set {
                if (value == _parameters.DistributionHidden) return;
                _parameters.DistributionHidden = value;
                OnPropertyChanged();
            }
        }

        public CustomColor DistributionModelColor {
            get { return _parameters.DistributionModelColor; }
            set {
                if (value == _parameters.DistributionModelColor) return;
                _parameters.DistributionModelColor = value;
                OnPropertyChanged();
            }
        }

        public TimeSeriesDistributionModel DistributionModelType {
            get { return _parameters.DistributionModelType; }
            set {
                if (value == _parameters.DistributionModelType) return;
                _parameters.DistributionModelType = value;
                OnPropertyChanged();
            }
        }

        public bool DisXAutoScale {
            get { return _parameters.DisXAutoScale; }
            set {
                if (value == _parameters.DisXAutoScale) return;
                _parameters.DisXAutoScale = value;
                OnPropertyChanged();
            }
        }

        public float DisXMax {
            get { return _parameters.DisXMax; }
            set {
                if (value == _parameters.DisXMax) return;
                _parameters.DisXMax = value;
                OnPropertyChanged();
            }
        }

        public float DisXMin {
            get { return _parameters.DisXMin; }
            set {
                if (value == _parameters.DisXMin) return;
                _parameters.DisXMin = value;
                OnPropertyChanged();
            }
        }

        public bool DisYAutoScale {
            get { return _parameters.DisYAutoScale; }
            set {
                if (value == _parameters.DisYAutoScale) return;
                _parameters.DisYAutoScale = value;
                OnPropertyChanged();
            }
        }

        public float DisYMax {
            get { return _parameters.DisYMax; }
            set {
                if (value == _parameters.DisYMax) return;
                _parameters.DisYMax = value;
                OnPropertyChanged();
            }
        }

        public float DisYMin {
            get { return _parameters.DisYMin; }
            set {
                if (value == _parameters.DisYMin) return;
                _parameters.DisYMin = value;
                OnPropertyChanged();
            }
        }

        public bool RemoveOutliers {
            get { return _parameters.RemoveOutliers; }
            set {
                if (value == _parameters.RemoveOutliers) return;
                _parameters.RemoveOutliers = value;
                OnPropertyChanged();
            }
        }

        public bool RemoveTrend {
            get { return _parameters.RemoveTrend; }
            set {
                if (value == _parameters.RemoveTrend) return;
                _parameters.RemoveTrend = value;
                OnPropertyChanged();
            }
        }

        public bool ShowCDF {
            get { return _parameters.ShowCDF; }
            set {
                if (value == _parameters.ShowCDF) return;
                _parameters.ShowCDF = value;
                OnPropertyChanged();
            }
        }

        public bool ShowDistributionModel {
            get { return _parameters.ShowDistributionModel; }
            set {
                if (value == _parameters.ShowDistributionModel) return;
                _parameters.ShowDistributionModel = value;
                OnPropertyChanged();
            }
        }

        public float OutliersUpperThreshold {
            get { return _parameters.OutliersUpperThreshold; }
            set {
                if (value == _parameters.OutliersUpperThreshold) return;
                _parameters.OutliersUpperThreshold = value;
                OnPropertyChanged();
            }
        }

        public float OutliersLowerThreshold {
            get { return _parameters.OutliersLowerThreshold; }
            set {
                if (value == _parameters.OutliersLowerThreshold) return;
                _parameters.OutliersLowerThreshold = value;
                OnPropertyChanged();
            }
        }

        public string[] DistributionColors {
            get { return _parameters.DistributionColors; }
            set {
                // Arrays are compared by reference. A new array holding the same strings still
                // replaces the stored one and raises the notice, while changing items inside the
                // current array raises nothing.
                if (value == _parameters.DistributionColors) return;
                _parameters.DistributionColors = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ViewModel

        public ObservableCollection<LocalizedEnumWrapperViewModel> DisModelEnumValues {
            get => disModelEnumValues;
            set {
                // There is no equality check here, so assigning the same collection again still
                // raises the notice.
                disModelEnumValues = value;
                OnPropertyChanged();
            }
        }

        public LocalizedEnumWrapperViewModel SelectedDisModelEnum {
            get => selectedDisModelEnum;
            set {
                if (value == selectedDisModelEnum) {
                    return;
                }

                selectedDisModelEnum = value;
                // Enum.Parse turns the wrapper's EnumName back into the model value. GetEnumValues
                // builds EnumName from each member's ToString, so every wrapper from
                // DisModelEnumValues parses. DistributionModelType raises its own notice only if
                // the parsed value differs.
                DistributionModelType = (TimeSeriesDistributionModel)Enum.Parse(typeof(TimeSeriesDistributionModel), selectedDisModelEnum.EnumName);
                OnPropertyChanged();
            }
        }

        public ObservableCollection<LocalizedEnumWrapperViewModel> DisAxisEnumValues {
            get => disAxisEnumValues;
            set {
                disAxisEnumValues = value;
                OnPropertyChanged();
            }
        }

        public LocalizedEnumWrapperViewModel SelectedDisAxisEnum {
            get => selectedDisAxisEnum;
            set {
                if (value == selectedDisAxisEnum) {
                    return;
                }

                selectedDisAxisEnum = value;
                // This is the same round trip as the model selection, here for the axis type.
                DistributionAxisType = (TimeSeriesDistributionAxis)Enum.Parse(typeof(TimeSeriesDistributionAxis), selectedDisAxisEnum.EnumName);
                OnPropertyChanged();
            }
        }

        public List<CustomColor> Colors {
            get => colors;
            set {
                colors = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected {
            get => isSelected;
            set {
                if (value == isSelected) {
                    return;
                }

                isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled {
            get => isEnabled;
            set {
                if (value == isEnabled) {
                    return;
                }

                isEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /**************************** Constructor ****************************/

        public SvalStatDistParametersViewModel(SvalStatDistParameters parameters) {
            _parameters = parameters;
            // Initialize needs _parameters to be assigned first, because it reads the stored enum
            // values and colours to choose the selected items.
            Initialize();
        }


        /**************************** Methods ****************************/
        public SvalStatDistParametersViewModel MakeCopy() {
            // The new view model gets the result of _parameters.Copy() rather than the object this
            // one edits. Its own constructor builds its enum lists and colour list again.
            return new SvalStatDistParametersViewModel(GetParameters());
        }
        
        public void UpdateLanguage() {
            UpdateEnumValues();
        }

        public SvalStatDistParameters GetParameters() {
            // Hands out the result of Copy, never _parameters itself.
            return _parameters.Copy();
        }

        private void Initialize() {
            // The lists must exist before the selections below, which query them.
            GetEnumValues();
            // The stored enum value is matched by its ToString against EnumName. With no match,
            // FirstOrDefault gives null; because selectedDisModelEnum is still null, the setter
            // returns at once without reaching Enum.Parse. With a match, the setter parses the
            // same value back, so DistributionModelType stays unchanged and raises no notice.
            SelectedDisModelEnum = DisModelEnumValues.Where(i => i.EnumName == DistributionModelType.ToString()).FirstOrDefault();
            SelectedDisAxisEnum = DisAxisEnumValues.Where(i => i.EnumName == DistributionAxisType.ToString()).FirstOrDefault();

            // Items are added after Colors is assigned. List<CustomColor> sends no change notice
            // for Add, so only the assignment itself raises PropertyChanged.
            Colors = new List<CustomColor>();
            // Each public static property of Colors is one named colour. Its name serves both as
            // the display name and, through BrushConverter, as the source of the code.
            System.Reflection.PropertyInfo[] properties = typeof(System.Windows.Media.Colors).GetProperties();
            System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
            foreach (System.Reflection.PropertyInfo prop in properties) {
                // ConvertFromString on a colour name yields a SolidColorBrush. Its ToString gives
                // the colour as an #AARRGGBB hex string, which is stored as the Code compared
                // below.
                Brush brush = (Brush)converter.ConvertFromString(prop.Name);
                Colors.Add(new CustomColor(prop.Name, brush.ToString()));
            }

            // Each stored colour is replaced by the item in Colors that has the same Code. The
            // selected item is then an actual member of the list the picker binds to. If no item
            // matches, the stored colour is kept.
            DistributionModelColor = Colors.Where(i => i.Code == DistributionModelColor?.Code).FirstOrDefault() ?? DistributionModelColor;
            CDFColor = Colors.Where(i => i.Code == CDFColor?.Code).FirstOrDefault() ?? CDFColor;
            LimitColor = Colors.Where(i => i.Code == LimitColor?.Code).FirstOrDefault() ?? LimitColor;
        }


        #region Language

        private void GetEnumValues() {
            ObservableCollection<LocalizedEnumWrapperViewModel> temp = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            Array enumValues = null;
            // Type.GetType with an assembly-qualified name loads the enum type by name from the
            // Quavoria.UP.Base assembly.
            var type = Type.GetType("Quavoria.UP.Base.Models.TimeSeriesDistributionAxis, Quavoria.UP.Base");
            if (type != null)
                enumValues = Enum.GetValues(type);
            // Each wrapper's localization key is this prefix, a dot and the member name. For a
            // member M of the axis enum, the key is Enum_TimeSeriesDistributionAxis.M.
            string keyPre = "Enum_" + "TimeSeriesDistributionAxis";
            foreach (var item in enumValues) {
                temp.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), "TimeSeriesDistributionAxis", keyPre + "." + item.ToString())));
            }
            // A new collection is assigned rather than filling the old one, so the property setter
            // raises a single notice for the whole list.
            DisAxisEnumValues = temp;

            // The same steps repeat for the model enum. temp and enumValues are reset first so
            // that no axis entries carry over.
            temp = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            enumValues = null;
            type = Type.GetType("Quavoria.UP.Base.Models.TimeSeriesDistributionModel, Quavoria.UP.Base");
            if (type != null)
                enumValues = Enum.GetValues(type);
            keyPre = "Enum_" + "TimeSeriesDistributionModel";
            foreach (var item in enumValues) {
                temp.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), "TimeSeriesDistributionModel", keyPre + "." + item.ToString())));
            }
            DisModelEnumValues = temp;
        }

        private void UpdateEnumValues() {
            // Only the captions of the existing wrappers are refreshed. The lists are not rebuilt,
            // so the selected items stay the same objects.
            foreach (LocalizedEnumWrapperViewModel enumVM in DisModelEnumValues) {
                enumVM.UpdateLanguage();
            }

            // The selected items are refreshed too. When they are members of the lists, as
            // Initialize sets them, they get UpdateLanguage a second time. The null-conditional
            // covers a stored value that matched no entry.
            SelectedDisModelEnum?.UpdateLanguage();

            foreach (LocalizedEnumWrapperViewModel enumVM in DisAxisEnumValues) {
                enumVM.UpdateLanguage();
            }

            SelectedDisAxisEnum?.UpdateLanguage();

        }
        #endregion

    }
}
