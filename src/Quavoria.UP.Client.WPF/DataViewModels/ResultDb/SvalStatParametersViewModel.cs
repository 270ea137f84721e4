/*
 * Wraps a SvalStatParameters object so a WPF view can bind to it. Each Data property reads and
 * writes the wrapped object, and raises PropertyChanged only when the value differs. The
 * constructor runs Initialize, which builds two choice lists (axis types and additional curves)
 * and a color list taken from every System.Windows.Media.Colors entry, then selects the stored
 * axis type and the first curve. Selections drive the stored data: picking an axis entry sets
 * AxisType, which in turn sets IsTimeAxis. Picking a curve loads its stored color into AddColor,
 * and AddColor writes its changes back into AdditionalCurveColors. XDateMin, XDateMax, the serial
 * sort expressions, IsSelected and IsEnabled live only in this object and are not part of
 * GetParameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ViewModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    /// <summary>
    /// Holds one SvalStatParameters instance for its whole lifetime; callers that need a detached
    /// result use GetParameters or MakeCopy.
    /// </summary>
    public class SvalStatParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// Every Data property reads and writes this object directly, so changes made through the
        /// view show up for anyone else holding the same instance.
        /// </summary>
        private readonly SvalStatParameters _parameters;
        
        public SvalStatParametersViewModel(SvalStatParameters parameters)
        {
            _parameters = parameters;

            // Initialize must run after _parameters is assigned, because it reads AxisType,
            // AdditionalCurveColors and the six color properties from it.
            Initialize();
        }

        #region Data

        /// <summary>
        /// Holds one color code string per additional curve, indexed by the curve enum's integer
        /// value, as SelectedCurveEnum and AddColor use it.
        /// </summary>
        public string[] AdditionalCurveColors
        {
            get { return _parameters.AdditionalCurveColors; }
            set
            {
                // The check compares array references, so changing an element of the same array
                // (as AddColor does) raises no notification; only assigning a different array
                // does.
                if (value == _parameters.AdditionalCurveColors)
                    return;
                _parameters.AdditionalCurveColors = value;
                OnPropertyChanged(nameof(AdditionalCurveColors));
            }
        }

        public TimeSeriesAxisType AxisType
        {
            get { return _parameters.AxisType; }
            set
            {
                // Index and ProdTime axes are non-time axes; every other axis type is
                // treated as a time axis, keeping IsTimeAxis in step with AxisType, also when
                // the value is unchanged.
                if (value == TimeSeriesAxisType.Index || value == TimeSeriesAxisType.ProdTime)
                    IsTimeAxis = false;
                else
                    IsTimeAxis = true;
                // AxisType is normally set through SelectedEnum, whose entry name is parsed back
                // into this enum.
                if (value == _parameters.AxisType)
                    return;
                _parameters.AxisType = value;
                OnPropertyChanged(nameof(AxisType));
            }
        }

        public string Category
        {
            get { return _parameters.Category; }
            set
            {
                if (value == _parameters.Category)
                    return;
                _parameters.Category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        /// <summary>
        /// 추가설정 임계수치(수준)
        /// </summary>
        public float ExtraLimit
        {
            get { return _parameters.ExtraLimit; }
            set
            {
                if (value == _parameters.ExtraLimit)
                    return;
                _parameters.ExtraLimit = value;
                OnPropertyChanged(nameof(ExtraLimit));
            }
        }

        /// <summary>
        /// 차이 통계치 색상
        /// </summary>
        public CustomColor DiffAverageColor
        {
            get { return _parameters.DiffAverageColor; }
            set
            {
                if (value == _parameters.DiffAverageColor)
                    return;
                _parameters.DiffAverageColor = value;
                OnPropertyChanged(nameof(DiffAverageColor));
            }
        }

        /// <summary>
        /// 추가설정 임계수치(수준) 색상
        /// </summary>
        public CustomColor ExtraLimitColor
        {
            get { return _parameters.ExtraLimitColor; }
            set
            {
                if (value == _parameters.ExtraLimitColor)
                    return;
                _parameters.ExtraLimitColor = value;
                OnPropertyChanged(nameof(ExtraLimitColor));
            }
        }

        /// <summary>
        /// 단기 통계치 색상
        /// </summary>
        public CustomColor FastAverageColor
        {
            get { return _parameters.FastAverageColor; }
            set
            {
                if (value == _parameters.FastAverageColor)
                    return;
                _parameters.FastAverageColor = value;
                OnPropertyChanged(nameof(FastAverageColor));
            }
        }

        /// <summary>
        /// 장기 통계치 색상
        /// </summary>
        public CustomColor SlowAverageColor
        {
            get { return _parameters.SlowAverageColor; }
            set
            {
                if (value == _parameters.SlowAverageColor)
                    return;
                _parameters.SlowAverageColor = value;
                OnPropertyChanged(nameof(SlowAverageColor));
            }
        }

        /// <summary>
        /// 수준 색상
        /// </summary>
        public CustomColor LimitColor
        {
            get { return _parameters.LimitColor; }
            set
            {
                if (value == _parameters.LimitColor)
                    return;
                _parameters.LimitColor = value;
                OnPropertyChanged(nameof(LimitColor));
            }
        }

        /// <summary>
        /// 측정치 색상
        /// </summary>
        public CustomColor ValueColor
        {
            get { return _parameters.ValueColor; }
            set
            {
                if (value == _parameters.ValueColor)
                    return;
                _parameters.ValueColor = value;
                OnPropertyChanged(nameof(ValueColor));
            }
        }

        /// <summary>
        /// The time constants are stored without a range check, and float values compare exactly,
        /// so any difference, however small, is written and notified.
        /// </summary>
        public float SlowAvgTimeConstant
        {
            get { return _parameters.SlowAvgTimeConstant; }
            set
            {
                if (value == _parameters.SlowAvgTimeConstant)
                    return;
                _parameters.SlowAvgTimeConstant = value;
                OnPropertyChanged(nameof(SlowAvgTimeConstant));
            }
        }

        public float FastAvgTimeConstant
        {
            get { return _parameters.FastAvgTimeConstant; }
            set
            {
                if (value == _parameters.FastAvgTimeConstant)
                    return;
                _parameters.FastAvgTimeConstant = value;
                OnPropertyChanged(nameof(FastAvgTimeConstant));
            }
        }

        public float DiffAvgValue
        {
            get { return _parameters.DiffAvgValue; }
            set
            {
                if (value == _parameters.DiffAvgValue)
                    return;
                _parameters.DiffAvgValue = value;
                OnPropertyChanged(nameof(DiffAvgValue));
            }
        }

        public bool MultipleCurves
        {
            get { return _parameters.MultipleCurves; }
            set
            {
                // Turning multiple curves on forces the axis to Time: the Time entry goes through
                // SelectedEnum, which sets AxisType and so makes IsTimeAxis true. This runs before
                // the equality check, so it also happens when MultipleCurves is already true;
                // turning it off leaves the axis as it is.
                if (value == true)
                    SelectedEnum = EnumValues.Where(i => i.EnumName == TimeSeriesAxisType.Time.ToString()).FirstOrDefault();
                if (value == _parameters.MultipleCurves)
                    return;
                _parameters.MultipleCurves = value;
                OnPropertyChanged(nameof(MultipleCurves));
            }
        }

        public bool ShowDiffAverage
        {
            get { return _parameters.ShowDiffAverage; }
            set
            {
                if (value == _parameters.ShowDiffAverage)
                    return;
                _parameters.ShowDiffAverage = value;
                OnPropertyChanged(nameof(ShowDiffAverage));
            }
        }

        /// <summary>
        /// 추가설정 임계수치(수준) 활성화 여부
        /// </summary>
        public bool ShowExtraLimit
        {
            get { return _parameters.ShowExtraLimit; }
            set
            {
                if (value == _parameters.ShowExtraLimit)
                    return;
                _parameters.ShowExtraLimit = value;
                OnPropertyChanged(nameof(ShowExtraLimit));
            }
        }

        public bool ShowFastAverage
        {
            get { return _parameters.ShowFastAverage; }
            set
            {
                if (value == _parameters.ShowFastAverage)
                    return;
                _parameters.ShowFastAverage = value;
                OnPropertyChanged(nameof(ShowFastAverage));
            }
        }

        public bool ShowLimit
        {
            get { return _parameters.ShowLimit; }
            set
            {
                if (value == _parameters.ShowLimit)
                    return;
                _parameters.ShowLimit = value;
                OnPropertyChanged(nameof(ShowLimit));
            }
        }

        public bool ShowSlowAverage
        {
            get { return _parameters.ShowSlowAverage; }
            set
            {
                if (value == _parameters.ShowSlowAverage)
                    return;
                _parameters.ShowSlowAverage = value;
                OnPropertyChanged(nameof(ShowSlowAverage));
            }
        }

        public bool ShowValue
        {
            get { return _parameters.ShowValue; }
            set
            {
                if (value == _parameters.ShowValue)
                    return;
                _parameters.ShowValue = value;
                OnPropertyChanged(nameof(ShowValue));
            }
        }

        public bool YAutoScale
        {
            get { return _parameters.YAutoScale; }
            set
            {
                if (value == _parameters.YAutoScale)
                    return;
                _parameters.YAutoScale = value;
                OnPropertyChanged(nameof(YAutoScale));
            }
        }

        public float YMax
        {
            get { return _parameters.YMax; }
            set
            {
                if (value == _parameters.YMax)
                    return;
                _parameters.YMax = value;
                OnPropertyChanged(nameof(YMax));
            }
        }

        public float YMin
        {
            get { return _parameters.YMin; }
            set
            {
                if (value == _parameters.YMin)
                    return;
                _parameters.YMin = value;
                OnPropertyChanged(nameof(YMin));
            }
        }

        public bool UseSerial
        {
            get { return _parameters.UseSerial; }
            set
            {
                if (value == _parameters.UseSerial)
                    return;
                _parameters.UseSerial = value;
                OnPropertyChanged(nameof(UseSerial));
            }
        }

        /// <summary>
        /// Serial is stored as given, including null or empty text; string == compares the text, so
        /// assigning the same text raises no notification.
        /// </summary>
        public string Serial
        {
            get { return _parameters.Serial; }
            set
            {
                if (value == _parameters.Serial)
                    return;
                _parameters.Serial = value;
                OnPropertyChanged(nameof(Serial));
            }
        }

        public bool XAutoScale
        {
            get { return _parameters.XAutoScale; }
            set
            {
                if (value == _parameters.XAutoScale)
                    return;
                _parameters.XAutoScale = value;
                OnPropertyChanged(nameof(XAutoScale));
            }
        }

        public float XMax
        {
            get { return _parameters.XMax; }
            set
            {
                if (value == _parameters.XMax)
                    return;
                _parameters.XMax = value;
                OnPropertyChanged(nameof(XMax));
            }
        }

        public float XMin
        {
            get { return _parameters.XMin; }
            set
            {
                if (value == _parameters.XMin)
                    return;
                _parameters.XMin = value;
                OnPropertyChanged(nameof(XMin));
            }
        }
        #endregion

        #region DataViewModel

        /// <summary>
        /// Choice list built in GetEnumValues from every TimeSeriesAxisType value; replacing the
        /// collection does not change SelectedEnum.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get { return enumValues; }
            set
            {
                enumValues = value;
                OnPropertyChanged(nameof(EnumValues));
            }
        }

        private LocalizedEnumWrapperViewModel selectedEnum;
        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get { return selectedEnum; }
            set
            {
                if (value == selectedEnum)
                    return;
                selectedEnum = value;
                // The wrapper's EnumName is the enum member name, so Enum.Parse turns it back into
                // the value; for example, the entry for Time yields TimeSeriesAxisType.Time, and
                // the AxisType setter then makes IsTimeAxis true.
                AxisType = (TimeSeriesAxisType)Enum.Parse(typeof(TimeSeriesAxisType), selectedEnum.EnumName);
                OnPropertyChanged(nameof(SelectedEnum));
            }
        }

        /// <summary>
        /// Color shown for the curve currently picked in SelectedCurveEnum.
        /// </summary>
        private CustomColor addColor;
        public CustomColor AddColor
        {
            get { return addColor; }
            set
            {
                if (value == addColor)
                    return;
                addColor = value;
                if (SelectedCurveEnum != null)
                {
                    // The curve enum's integer value is the index into AdditionalCurveColors, so
                    // the array needs an element for every curve value.
                    int pos = (int)Enum.Parse(typeof(TimeSeriesAdditionalCurve), selectedCurveEnum.EnumName);
                    // Writes the element in place; AdditionalCurveColors therefore raises no
                    // change notification here. A null addColor keeps the stored colour.
                    if (addColor != null && AdditionalCurveColors[pos] != addColor.Code) 
                        AdditionalCurveColors[pos] = addColor.Code;
                }
                OnPropertyChanged(nameof(AddColor));
            }
        }

        /// <summary>
        /// Choice list of every TimeSeriesAdditionalCurve value, built in GetEnumValues.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumCurveValues;
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumCurveValues
        {
            get { return enumCurveValues; }
            set
            {
                enumCurveValues = value;
                OnPropertyChanged(nameof(EnumCurveValues));
            }
        }

        private LocalizedEnumWrapperViewModel selectedCurveEnum;
        public LocalizedEnumWrapperViewModel SelectedCurveEnum
        {
            get { return selectedCurveEnum; }
            set
            {
                if (value == selectedCurveEnum)
                    return;
                selectedCurveEnum = value;
                var em = (TimeSeriesAdditionalCurve)Enum.Parse(typeof(TimeSeriesAdditionalCurve), selectedCurveEnum.EnumName);
                // The selected curve's integer value picks its slot; for a curve whose value is 0,
                // the color at index 0 is looked up.
                int pos = (int)em;

                // Finds the Colors entry whose Code equals the stored string. A match has that
                // same code, so the write-back in AddColor's setter changes nothing. With no match
                // AddColor becomes null, and that setter then leaves the stored color alone.
                AddColor = Colors.Where(i => i.Code == AdditionalCurveColors[pos]).FirstOrDefault();

                OnPropertyChanged(nameof(SelectedCurveEnum));
            }
        }

        /// <summary>
        /// Filled once in Initialize; its Codes are compared with the strings in
        /// AdditionalCurveColors and with the codes of the six stored colors.
        /// </summary>
        private List<CustomColor> colors;
        public List<CustomColor> Colors
        {
            get { return colors; }
            set
            {
                colors = value;
                OnPropertyChanged(nameof(Colors));
            }
        }

        /// <summary>
        /// XDateMin and XDateMax are kept only in this view model; the wrapped parameters and
        /// GetParameters do not carry them.
        /// </summary>
        private DateTime xDateMin;
        public DateTime XDateMin
        {
            get { return xDateMin; }
            set
            {
                if (value == xDateMin)
                    return;
                xDateMin = value;
                OnPropertyChanged(nameof(XDateMin));
            }
        }

        private DateTime xDateMax;
        public DateTime XDateMax
        {
            get { return xDateMax; }
            set
            {
                if (value == xDateMax)
                    return;
                xDateMax = value;
                OnPropertyChanged(nameof(XDateMax));
            }
        }

        /// <summary>
        /// Derived from AxisType by its setter: false for Index and ProdTime, true for every other
        /// axis type. It stays false until Initialize selects the stored axis type.
        /// </summary>
        private bool isTimeAxis;
        public bool IsTimeAxis
        {
            get { return isTimeAxis; }
            set
            {
                if (value == isTimeAxis)
                    return;
                isTimeAxis = value;
                OnPropertyChanged(nameof(IsTimeAxis));
            }
        }
        /// <summary>
        /// Held only here; nothing shown writes it into _parameters.
        /// </summary>
        private string serialDateSortRegExp;
        public string SerialDateSortRegExp
        {
            get { return serialDateSortRegExp; }
            set
            {
                if (value == serialDateSortRegExp)
                    return;
                serialDateSortRegExp = value;
                OnPropertyChanged(nameof(SerialDateSortRegExp));
            }
        }

        private string serialDateSortRegExpGrouping;
        public string SerialDateSortRegExpGrouping
        {
            get { return serialDateSortRegExpGrouping; }
            set
            {
                if (value == serialDateSortRegExpGrouping)
                    return;
                serialDateSortRegExpGrouping = value;
                OnPropertyChanged(nameof(SerialDateSortRegExpGrouping));
            }
        }

        /// <summary>
        /// IsSelected and IsEnabled are view state only; a view model made by MakeCopy starts with
        /// both false.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// 선택 여부
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected)
                    return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool isEnabled;
        /// <summary>
        /// 사용 여부
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// Builds a new view model around a copy of the parameters, so the result runs Initialize
        /// again. View-only state such as IsSelected, IsEnabled, XDateMin and the serial sort
        /// expressions starts at its defaults rather than being copied.
        /// </summary>
        public SvalStatParametersViewModel MakeCopy()
        {
            return new SvalStatParametersViewModel(GetParameters());
        }
        /// <summary>
        /// Returns _parameters.Copy() rather than the wrapped instance, unlike the stick and table
        /// view models, whose GetParameters hand back the live object.
        /// </summary>
        public SvalStatParameters GetParameters()
        {
            return _parameters.Copy();
        }

        /// <summary>
        /// Refreshes the localized text of the choice lists after a language change; the lists are
        /// not rebuilt, so the current selections stay.
        /// </summary>
        public void UpdateLanguage()
        {
            UpdateEnumValues();
        }

        /// <summary>
        /// Order matters: the enum lists must exist before SelectedEnum and SelectedCurveEnum are
        /// looked up, and Colors must be filled before SelectedCurveEnum, whose setter searches it.
        /// </summary>
        private void Initialize()
        {
            GetEnumValues();
            var type = typeof(System.Windows.Media.Colors);
            // Each public static property of System.Windows.Media.Colors is a named color, so
            // reflection yields one property per named color.
            var properties = type.GetProperties();
            Colors = new List<CustomColor>();

            var brushConverter = new BrushConverter();
            foreach (var property in properties)
            {
                // BrushConverter turns the color name into a SolidColorBrush, whose ToString gives
                // its ARGB hex text; for example, Red becomes #FFFF0000. The name and this text
                // make up each CustomColor.
                var brushConvert = (System.Windows.Media.Brush)brushConverter.ConvertFromString(property.Name);
                Colors.Add(new CustomColor(property.Name, brushConvert.ToString()));
            }

            // Selecting the entry that matches the stored AxisType runs the AxisType setter, and
            // that is what sets IsTimeAxis from the saved value.
            SelectedEnum = EnumValues.Where(i => i.EnumName == AxisType.ToString()).FirstOrDefault();

            // Selecting the first curve loads its stored color into AddColor through the
            // SelectedCurveEnum setter.
            SelectedCurveEnum = EnumCurveValues.FirstOrDefault();
            // AddColor is then looked up from element 0 of AdditionalCurveColors; if no entry
            // matches, AddColor becomes null and the stored string stays unchanged.
            AddColor = Colors.Where(i => i.Code == AdditionalCurveColors[0]).FirstOrDefault();

            // Each stored colour is replaced by the Colors entry with the same code; an unknown
            // code keeps the stored colour.
            ValueColor = Colors.Where(i => i.Code == ValueColor?.Code).FirstOrDefault() ?? ValueColor;
            LimitColor = Colors.Where(i => i.Code == LimitColor?.Code).FirstOrDefault() ?? LimitColor;
            ExtraLimitColor = Colors.Where(i => i.Code == ExtraLimitColor?.Code).FirstOrDefault() ?? ExtraLimitColor;
            FastAverageColor = Colors.Where(i => i.Code == FastAverageColor?.Code).FirstOrDefault() ?? FastAverageColor;
            SlowAverageColor = Colors.Where(i => i.Code == SlowAverageColor?.Code).FirstOrDefault() ?? SlowAverageColor;
            DiffAverageColor = Colors.Where(i => i.Code == DiffAverageColor?.Code).FirstOrDefault() ?? DiffAverageColor;
        }

        /// <summary>
        /// Builds both choice lists by resolving each enum type from its assembly-qualified name
        /// and wrapping every value.
        /// </summary>
        private void GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> list = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            Array vals = null;
            var type = Type.GetType("Quavoria.UP.Base.Models.TimeSeriesAxisType, Quavoria.UP.Base");
            if (type != null)
            {
                vals = Enum.GetValues(type);
            }

            string baseString = "Enum_TimeSeriesAxisType";
            foreach (var val in vals)
            {
                // Each entry carries the member name, the enum type name and a key of the form
                // Enum_TimeSeriesAxisType.<member>, such as Enum_TimeSeriesAxisType.Time. The
                // member name is what SelectedEnum later parses.
                list.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(val.ToString(), "TimeSeriesAxisType", baseString + "." + val.ToString())));
            }

            // Assigning a new collection raises PropertyChanged for EnumValues.
            EnumValues = list;

            var curveList = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            // vals is reset so that the axis enum's values cannot be reused for the curve list.
            vals = null;
            type = Type.GetType("Quavoria.UP.Base.Models.TimeSeriesAdditionalCurve, Quavoria.UP.Base");
            if (type != null)
            {
                vals = Enum.GetValues(type);
            }

            baseString = "Enum_TimeSeriesAdditionalCurve";
            foreach (var val in vals)
            {
                // Same scheme for curves, with keys such as
                // Enum_TimeSeriesAdditionalCurve.<member>; SelectedCurveEnum parses the member
                // name back to find the array slot.
                curveList.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(val.ToString(), "TimeSeriesAdditionalCurve", baseString + "." + val.ToString())));
            }

            EnumCurveValues = curveList;
        }

        /// <summary>
        /// Asks every wrapper in both lists to refresh its text, then the current selections as
        /// well.
        /// </summary>
        private void UpdateEnumValues()
        {
            foreach (var obj in EnumValues)
            {
                obj.UpdateLanguage();
            }
            if (SelectedEnum != null)
            {
                SelectedEnum.UpdateLanguage();
            }

            foreach (var obj in EnumCurveValues)
            {
                obj.UpdateLanguage();
            }
            if (SelectedCurveEnum != null)
            {
                SelectedCurveEnum.UpdateLanguage();
            }
        }

        #endregion
    }
}
