/*
 * Presents a ColorThreshold for editing: its two threshold values, its display colour, and a
 * palette of colours to choose from. The constructor fills the palette at once. If the stored
 * colour's code matches a palette entry, it then points Color at that entry. Setters write
 * straight through to the wrapped model and raise change notifications.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ColorThresholdViewModel : ViewModelBase
    {
        public readonly ColorThreshold _colorThreshold;
        private List<CustomColor> colors;
        private bool isSelected;
        private bool isEnabled;

        public ColorThresholdViewModel(ColorThreshold colorThreshold)
        {
            _colorThreshold = colorThreshold;

            Initialize();
        }

        public double LowerThreshold
        {
            get => _colorThreshold.LowerThreshold;
            set
            {
                if (value == _colorThreshold.LowerThreshold) return;
                _colorThreshold.LowerThreshold = value;
                OnPropertyChanged();
            }
        }
        public double UpperThreshold
        {
            get => _colorThreshold.UpperThreshold;
            set
            {
                if (value == _colorThreshold.UpperThreshold) return;
                _colorThreshold.UpperThreshold = value;
                OnPropertyChanged();
            }
        }

        public CustomColor Color

        {
            get => _colorThreshold.Color;
            set
            {
                // The casts force a reference comparison. An equal-looking but separate
                // CustomColor still counts as a change and is stored.
                if ((object)value == (object)_colorThreshold.Color) return;
                _colorThreshold.Color = value;
                OnPropertyChanged();
            }
        }

        public List<CustomColor> Colors
        {
            get => colors;
            set
            {
                // Unlike the other setters, this one raises a notification even when the same list
                // is assigned again.
                colors = value;
                OnPropertyChanged("Colors");
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged();
            }
        }
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                OnPropertyChanged();
            }
        }

        private void Initialize()
        {
            Colors = new List<CustomColor>();
            // Reflection lists every public property of the WPF Colors class. Each property name
            // is turned into a brush, and the brush's string form becomes the colour code.
            PropertyInfo[] colorsProperties = typeof(System.Windows.Media.Colors).GetProperties();
            var converter = new BrushConverter();

            foreach (PropertyInfo prop in colorsProperties)
            {
                var brush = (Brush)converter.ConvertFromString(prop.Name);
                Colors.Add(new CustomColor(prop.Name, brush.ToString()));
            }

            // Swapping in the matching palette instance lets the stored colour match a list entry
            // by reference. This needs _colorThreshold.Color to be non-null, or the code lookup
            // throws.
            if (Colors.Any(i => i.Code == _colorThreshold.Color.Code))
            {
                Color = Colors.Where(i => i.Code == _colorThreshold.Color.Code).FirstOrDefault();
            }
        }
    }
}
