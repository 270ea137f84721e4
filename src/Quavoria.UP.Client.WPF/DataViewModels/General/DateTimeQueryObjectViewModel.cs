using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// View model for a <see cref="DateTimeQueryObject"/>.
    /// </summary>
    public class DateTimeQueryObjectViewModel : QueryObjectViewModel
    {

        private LocalizedEnumWrapperViewModel selectedEnum;
        /// <summary>
        /// Holds a pointer to _queryObject, but casts it to a DateTimeQueryObject.
        /// This provides easier access to the properties of the DateTimeQueryObject.
        /// </summary>
        protected DateTimeQueryObject dateTimeQueryObject => (DateTimeQueryObject)_queryObject;
        /// <summary>
        /// In these time bases From and Until are edited directly, so editing a date does not force
        /// DateTime.
        /// </summary>
        private List<DateTimeQueryEnum> flexibleDateTimeQueryEnums = new List<DateTimeQueryEnum>()
        {
            DateTimeQueryEnum.Day,
            DateTimeQueryEnum.DateTime,
            DateTimeQueryEnum.LastNDaysBefore,
            DateTimeQueryEnum.LastNHoursBefore,
            DateTimeQueryEnum.LastNMinutesBefore,
            DateTimeQueryEnum.LastNMonthsBefore,
            DateTimeQueryEnum.LastNWeeksBefore,
        };

        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues = new ObservableCollection<LocalizedEnumWrapperViewModel>();

        /// <summary>
        /// Creates a new instance of a <see cref="DateTimeQueryObjectViewModel"/> using the given <paramref name="dateTimeQueryObject" />.
        /// </summary>
        /// <param name="dateTimeQueryObject">The DateTimeQueryObject encapsulated by this view model.</param>
        public DateTimeQueryObjectViewModel(DateTimeQueryObject dateTimeQueryObject) : base(dateTimeQueryObject)
        {
            // The wrappers must exist before TimeBase is set, because the TimeBase setter looks up
            // its wrapper in EnumValues.
            this.EnumValues = GetEnumValues();
        }

        #region DateTimeQueryObject Property Wrappers

        /// <summary>
        /// From property of the DateTimeQueryObject this view model is encapsulating.
        /// </summary>
        public DateTime From
        {
            get { return dateTimeQueryObject.From; }
            set
            {
                if (value != dateTimeQueryObject.From)
                {
                    // Dates can only be set when in the dynamic time base
                    if (!flexibleDateTimeQueryEnums.Contains(this.TimeBase))
                    {
                        // Changing TimeBase here recalculates From and Until for custom-interval
                        // mode before the new date is applied. The date picked by the user then
                        // overwrites only the date part of the value just calculated.
                        this.TimeBase = DateTimeQueryEnum.DateTime;
                    }

                    // Set the day, month, and year, but keep the hour, minute, second
                    dateTimeQueryObject.From = new DateTime(value.Year, value.Month, value.Day, dateTimeQueryObject.From.Hour, dateTimeQueryObject.From.Minute, dateTimeQueryObject.From.Second);
                    OnPropertyChanged("From");
                }
            }
        }

        /// <summary>
        /// Until property of the DateTimeQueryObject this view model is encapsulating.
        /// </summary>
        public DateTime Until
        {
            get { return dateTimeQueryObject.Until; }
            set
            {
                if (value != dateTimeQueryObject.Until)
                {
                    // Dates can only be set when in the dynamic time base
                    if (!flexibleDateTimeQueryEnums.Contains(this.TimeBase))
                    {
                        this.TimeBase = DateTimeQueryEnum.DateTime;
                    }

                    // Set the day, month, and year, but keep the hour, minute, second
                    dateTimeQueryObject.Until = new DateTime(value.Year, value.Month, value.Day, dateTimeQueryObject.Until.Hour, dateTimeQueryObject.Until.Minute, dateTimeQueryObject.Until.Second);
                    // In Day and the LastN*Before modes, Until is the anchor. A new Until date therefore
                    // recomputes From, and for Day it recomputes both ends on that date.
                    if (new List<DateTimeQueryEnum>() { DateTimeQueryEnum.Day, DateTimeQueryEnum.LastNMinutesBefore, DateTimeQueryEnum.LastNHoursBefore, DateTimeQueryEnum.LastNDaysBefore, DateTimeQueryEnum.LastNWeeksBefore, DateTimeQueryEnum.LastNMonthsBefore }.Contains(this.TimeBase))
                    {
                        CalculateFromUntil();
                    }

                    OnPropertyChanged("Until");
                }
            }
        }

        /// <summary>
        /// TimeBase property of the DateTimeQueryObject this view model is encapsulating.
        /// </summary>
        public DateTimeQueryEnum TimeBase
        {
            get { return dateTimeQueryObject.TimeBase; }
            set
            {
                dateTimeQueryObject.TimeBase = value;
                // The bounds are recalculated before TimeBase is announced, so bindings that react
                // to the change already read the new From and Until.
                CalculateFromUntil();
                OnPropertyChanged("TimeBase");

                // First() throws if no wrapper has this name, so EnumValues must hold a wrapper
                // for every DateTimeQueryEnum value. This nested assignment re-enters the
                // SelectedEnum setter, which calls this setter once more with the same value. That
                // second pass reaches this line again and passes the same wrapper instance, so the
                // setter's inequality check stops the loop.
                this.SelectedEnum = EnumValues.Where(i => i.EnumName == value.ToString()).First();

                // Both visibility properties are derived from TimeBase and have no setters, so
                // they must be announced here whenever TimeBase changes.
                OnPropertyChanged("IsNVisible");
                OnPropertyChanged("IsFromVisible");
            }
        }

        /// <summary>
        /// N property of the DateTimeQueryObject this view model is encapsulating.
        /// </summary>
        public int N
        {
            get { return dateTimeQueryObject.N; }
            set
            {
                if (value != dateTimeQueryObject.N)
                {
                    dateTimeQueryObject.N = value;
                    CalculateFromUntil();
                    OnPropertyChanged("N");
                }
            }
        }

        /// <summary>
        /// The offset that should be applied to the date ranges
        /// for the past day, week and month.
        /// </summary>
        public int ShiftOffset
        {
            get { return dateTimeQueryObject.ShiftOffset; }
            set
            {
                if (value != dateTimeQueryObject.ShiftOffset)
                {
                    dateTimeQueryObject.ShiftOffset = value;

                    OnPropertyChanged("ShiftOffset");
                }
            }
        }

        /// <summary>
        /// True, if the offset should be used for computing
        /// the date ranges for the past day, week and month.
        /// </summary>
        public bool UseShiftOffset
        {
            get { return dateTimeQueryObject.UseShiftOffset; }
            set
            {
                dateTimeQueryObject.UseShiftOffset = value;
                // With a zero offset, shifted and unshifted bounds are the same, so no
                // recalculation is needed.
                if (ShiftOffset != 0)
                {
                    CalculateFromUntil(true);
                }
                OnPropertyChanged("UseShiftOffset");
            }
        }

        #endregion DateTimeQueryObject Property Wrappers

        #region Additional Properties

        /// <summary>
        /// Convenience wrapper for retrieving and updating the Time of <see cref="From" />,
        /// including setting the hour and minute to the current time on changes.
        /// </summary>
        public string FromTime
        {
            get { return String.Format("{0:00}:{1:00}", dateTimeQueryObject.From.TimeOfDay.Hours, dateTimeQueryObject.From.TimeOfDay.Minutes); }
            set
            {
                // TimeSpan.TryParse accepts a leading minus sign, so negative input is rejected
                // before parsing. Input equal to the displayed value is ignored so a rebinding
                // does not rewrite the stored seconds.
                if (value != String.Format("{0:00}:{1:00}", dateTimeQueryObject.From.TimeOfDay.Hours, dateTimeQueryObject.From.TimeOfDay.Minutes) && !value.StartsWith("-"))
                {
                    TimeSpan time;
                    // Only the Hours, Minutes and Seconds of the parsed span are used. A day part,
                    // as in "1.08:30", is dropped. Example: "08:30" becomes 08:30:00 on the stored
                    // date. Input that does not parse leaves From unchanged.
                    if (TimeSpan.TryParse(value, out time))
                    {
                        dateTimeQueryObject.From = new DateTime(dateTimeQueryObject.From.Year, dateTimeQueryObject.From.Month, dateTimeQueryObject.From.Day, time.Hours, time.Minutes, time.Seconds, dateTimeQueryObject.From.Kind);
                    }
                }
            }
        }

        /// <summary>
        /// Convenience wrapper for retrieving and updating the Time of <see cref="Until" />,
        /// including setting the hour and minute to the current time on changes.
        /// </summary>
        public string UntilTime
        {
            get { return String.Format("{0:00}:{1:00}", dateTimeQueryObject.Until.TimeOfDay.Hours, dateTimeQueryObject.Until.TimeOfDay.Minutes); }
            set
            {
                if (value != String.Format("{0:00}:{1:00}", dateTimeQueryObject.Until.TimeOfDay.Hours, dateTimeQueryObject.Until.TimeOfDay.Minutes) && !value.StartsWith("-"))
                {
                    TimeSpan time;
                    if (TimeSpan.TryParse(value, out time))
                    {
                        dateTimeQueryObject.Until = new DateTime(dateTimeQueryObject.Until.Year, dateTimeQueryObject.Until.Month, dateTimeQueryObject.Until.Day, time.Hours, time.Minutes, time.Seconds, dateTimeQueryObject.Until.Kind);
                        // In the LastN*Before modes, a new Until time shifts From so the window keeps its
                        // length of N units. Day is not listed, so an Until time typed in Day mode
                        // is kept as typed.
                        if (new List<DateTimeQueryEnum>() { DateTimeQueryEnum.LastNMinutesBefore, DateTimeQueryEnum.LastNHoursBefore, DateTimeQueryEnum.LastNDaysBefore, DateTimeQueryEnum.LastNWeeksBefore, DateTimeQueryEnum.LastNMonthsBefore }.Contains(this.TimeBase))
                        {
                            CalculateFromUntil();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All DateTimeQueryEnum values represented as LocalizedEnumWrapperViewModels.
        /// Used for setting up the user input options in the UI.
        /// </summary>
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get { return enumValues; }
            set
            {
                enumValues = value;
                this.OnPropertyChanged("EnumValues");
            }
        }
        
        /// <summary>
        /// The currently selected DateTimeQueryEnum, represented as a LocalizedEnumWrapperViewModel.
        /// </summary>
        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get { return this.selectedEnum; }
            set
            {
                if (value != this.selectedEnum)
                {
                    this.selectedEnum = value;
                    // Setting TimeBase calls back into this setter with the wrapper already stored
                    // in selectedEnum, so the field must be assigned first or the two setters
                    // recurse without end. The parse relies on EnumName being the exact enum
                    // member name, as GetEnumValues builds it.
                    this.TimeBase = (DateTimeQueryEnum)Enum.Parse(typeof(DateTimeQueryEnum), selectedEnum.EnumName);
                    this.OnPropertyChanged("SelectedEnum");
                }
            }
        }

        /// <summary>
        /// Indicates whether the N textbox should be visible on the set time boxes - e.g. if 'last day', 'next day', etc. was selected.
        /// </summary>
        public bool IsNVisible
        {
            get
            {
                // These are the time bases whose range depends on N.
                if (new List<DateTimeQueryEnum>() { DateTimeQueryEnum.LastNDays, DateTimeQueryEnum.LastNHours, DateTimeQueryEnum.LastNMinutes, DateTimeQueryEnum.LastNWeeks, DateTimeQueryEnum.LastNMonths, DateTimeQueryEnum.LastNYears, DateTimeQueryEnum.LastNMinutesBefore, DateTimeQueryEnum.LastNHoursBefore, DateTimeQueryEnum.LastNDaysBefore, DateTimeQueryEnum.LastNWeeksBefore, DateTimeQueryEnum.LastNMonthsBefore }.Contains(this.TimeBase))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Indicates whether the From textboxes should be visible - e.g. invisible, if a single day was selected.
        /// </summary>
        public bool IsFromVisible
        {
            get
            {
                // In Day mode the range is one whole day taken from Until's date, so only one date
                // is shown.
                if (this.TimeBase == DateTimeQueryEnum.Day)
                    return false;

                return true;
            }
        }

        #endregion Additional Properties

        #region Convenience Methods

        /// <summary>
        /// Sets the given <paramref name="dateTime" /> value on the 'from' or 'until' side,
        /// depending on <paramref name="isFrom" />.
        /// </summary>
        /// <param name="dateTime">DateTime value to be set on the given side (from/until) in <see cref="DateTimeQueryObject" />.</param>
        /// <param name="isFrom">Indicates whether the <paramref name="dateTime" /> value should be set on the 'from' direction.</param>
        public void SetFromUntil(DateTime dateTime, bool isFrom)
        {
            if (isFrom)
            {
                // Equal values raise no notification, so setting the bounds again with the same
                // values does not update the UI again.
                if (dateTime != dateTimeQueryObject.From)
                {
                    dateTimeQueryObject.From = dateTime;
                    // From and FromTime both read the same DateTime, so both must be announced or
                    // the time box shows a stale value.
                    OnPropertyChanged("From");
                    OnPropertyChanged("FromTime");
                }
            }
            else
            {
                if (dateTime != dateTimeQueryObject.Until)
                {
                    dateTimeQueryObject.Until = dateTime;
                    OnPropertyChanged("Until");
                    OnPropertyChanged("UntilTime");
                }
            }
        }

        /// <summary>
        /// Updates the language of all enum values, by invoking <see cref="LocalizedEnumWrapperViewModel.UpdateLanguage" /> on all
        /// <see cref="LocalizedEnumWrapperViewModel" /> instances on <see cref="EnumValues" />.
        /// </summary>
        private void UpdateEnumValues()
        {
            foreach (LocalizedEnumWrapperViewModel enumValue in EnumValues)
            {
                enumValue.UpdateLanguage();
            }

            // SelectedEnum is normally one of EnumValues, so this refreshes it a second time. The
            // null check covers the time before RestoreSettings has chosen a value.
            if (SelectedEnum != null)
            {
                SelectedEnum.UpdateLanguage();
            }
        }

        /// <summary>
        /// Returns an observable collection containing LocalizedEnumWrapperViewModel instances for all DateTimeQueryEnum values.
        /// </summary>
        /// <returns>Observable collection containing LocalizedEnumWrapperViewModel instances for all DateTimeQueryEnum values.</returns>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> result = new ObservableCollection<LocalizedEnumWrapperViewModel>();

            // Determine all values on the given enum - unfortunately enums aren't natively IEnumerable<> so you have to get the values in a less generic way
            Array values = null;
            // Every enum value gets a wrapper, so lookups by TimeBase.ToString() always find a
            // match.
            Type type = Type.GetType("Quavoria.UP.Base.Models.DateTimeQueryEnum, Quavoria.UP.Base");
            if (type != null)
            {
                values = Enum.GetValues(type);
            }

            // Populate result collection with LocalizedEnumWrapper instances for each enum value
            string enumKeyPrefix = "Enum_DateTimeQueryEnum";
            foreach (object val in values)
            {
                // The resource key is the prefix plus the member name, for example
                // "Enum_DateTimeQueryEnum.LastDays".
                result.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(val.ToString(), "DateTimeQueryEnum", enumKeyPrefix + "." + val.ToString())));
            }

            return result;
        }

        /// <summary>
        /// Calculates From/Until for the current <see cref="TimeBase" />. Automatically calculates new values for From/Until
        /// if the time base is set to one of the dynamic date time
        /// kinds.
        /// </summary>
        /// <param name="applyShiftOffset">Optionally apply the shift offset, when updating the from/until dates. Defaults to false.</param>
        private void CalculateFromUntil(bool applyShiftOffset = false)
        {
            DateTime now = DateTime.Now;
            int currentYear = now.Year;
            int currentMonth = now.Month;
            int currentDay = now.Day;
            switch (this.TimeBase)
            {
                case DateTimeQueryEnum.CurrentMonth:
                    {
                        // The month ends at 23:59:59 on its last day, from DaysInMonth. Example:
                        // February in a leap year ends on the 29th.
                        SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0), true);
                        SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59), false);
                        break;
                    }
                case DateTimeQueryEnum.CurrentQuarter:
                    {
                        CalculateQuarter(true);
                        break;
                    }
                case DateTimeQueryEnum.CurrentWeek:
                    {
                        SetFromUntil(CalculateCurrentWeek(false), true);
                        SetFromUntil(CalculateCurrentWeek(true), false);
                        break;
                    }
                case DateTimeQueryEnum.CurrentYear:
                    {
                        SetFromUntil(new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0), true);
                        SetFromUntil(new DateTime(DateTime.Now.Year, 12, 31, 23, 59, 59), false);
                        break;
                    }
                case DateTimeQueryEnum.Day:
                    {
                        // Only the UseShiftOffset setter passes applyShiftOffset. It matters only
                        // when the offset is being switched off, because the shifted range can
                        // then straddle two calendar dates.
                        if (applyShiftOffset)
                        {
                            if (this.UseShiftOffset)
                            {
                                // The offset is in minutes and moves both ends by the same amount.
                                // Example: 360 turns 00:00:00–23:59:59 into 06:00:00 and, on the
                                // next day, 05:59:59.
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 0, 0, 0).AddMinutes(this.ShiftOffset), true);
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 23, 59, 59).AddMinutes(this.ShiftOffset), false);
                            }
                            else if (this.ShiftOffset > 0)
                            {
                                SetFromUntil(new DateTime(From.Year, From.Month, From.Day, 0, 0, 0), true);
                                SetFromUntil(new DateTime(From.Year, From.Month, From.Day, 23, 59, 59), false);
                            }
                            else
                            {
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 0, 0, 0), true);
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 23, 59, 59), false);
                            }
    
                            
                        }
                        else
                        {
                            // In Day mode, Until's date is the anchor, and the selected day is
                            // rebuilt from it whenever the time base or Until changes.
                            if (this.UseShiftOffset)
                            {
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 0, 0, 0).AddMinutes(this.ShiftOffset), true);
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 23, 59, 59).AddMinutes(this.ShiftOffset), false);
                            }
                            else
                            {
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 0, 0, 0), true);
                                SetFromUntil(new DateTime(Until.Year, Until.Month, Until.Day, 23, 59, 59), false);
                            }                            
                        }

                        break;
                    }
                case DateTimeQueryEnum.Today:
                    {
                        if (this.UseShiftOffset)
                        {
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddMinutes(this.ShiftOffset), true);
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).AddMinutes(this.ShiftOffset), false);
                        }
                        else
                        {
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0), true);
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59), false);
                        }

                        break;
                    }
                case DateTimeQueryEnum.Yesterday:
                    {
                        if (this.UseShiftOffset)
                        {
                            // Yesterday is today's midnight minus one day, with the same optional
                            // minute offset as Today.
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).Subtract(new TimeSpan(1, 0, 0, 0)).AddMinutes(this.ShiftOffset), true);

                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).Subtract(new TimeSpan(1, 0, 0, 0)).AddMinutes(this.ShiftOffset), false);
                        }
                        else
                        {
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).Subtract(new TimeSpan(1, 0, 0, 0)), true);

                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).Subtract(new TimeSpan(1, 0, 0, 0)), false);
                        }

                        break;
                    }
                case DateTimeQueryEnum.LastYear:
                    {
                        SetFromUntil(new DateTime(currentYear - 1, 1, 1, 0, 0, 0), true);
                        SetFromUntil(new DateTime(currentYear - 1, 12, 31, 23, 59, 59), false);
                        break;
                    }
                case DateTimeQueryEnum.LastQuarter:
                    {
                        CalculateQuarter(false);
                        break;
                    }
                case DateTimeQueryEnum.LastMonth:
                    {
                        CalculateLastMonth(currentYear, currentMonth);
                        break;
                    }
                case DateTimeQueryEnum.LastWeek:
                    {
                        SetFromUntil(CalculateLastWeek(true), true);
                        SetFromUntil(CalculateLastWeek(false), false);
                        break;
                    }
                case DateTimeQueryEnum.LastNDays:
                    {
                        // The rolling "last" ranges end at the current instant, not at the end of
                        // a day, and keep the current time of day in From.
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(this.N, 0, 0, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNHours:
                    {
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(this.N, 0, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNMinutes:
                    {
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(0, this.N, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNWeeks:
                    {
                        // A week is counted as exactly seven days, regardless of the culture's
                        // first day of the week.
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(7 * this.N, 0, 0, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNMonths:
                    {
                        // LastNMonths starts on the first day of the month N months back and runs
                        // until now, so the range covers the whole start month.
                        SetFromUntil(CalculateLastNMonths(currentYear, currentMonth, this.N), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNYears:
                    {
                        // LastNYears starts on 1 January of the year N years back and runs until
                        // now. Example: with N 2, the range includes the whole of the year two
                        // back and the year before this one.
                        SetFromUntil(new DateTime(currentYear - this.N, 1, 1, 0, 0, 0), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNMinutesBefore:
                    {
                        // Until is rebuilt from the clock only when it equals the current instant
                        // exactly. Otherwise Until stays fixed and only From is moved back N
                        // minutes.
                        if (this.dateTimeQueryObject.Until == DateTime.Now)
                        {
                            SetFromUntil(DateTime.Now.Subtract(new TimeSpan(0, this.N, 0)), true);
                            SetFromUntil(DateTime.Now, false);
                        }
                        else
                            SetFromUntil(Until.Subtract(new TimeSpan(0, this.N, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNHoursBefore:
                    {
                        if (this.dateTimeQueryObject.Until == DateTime.Now)
                        {
                            SetFromUntil(DateTime.Now.Subtract(new TimeSpan(this.N, 0, 0)), true);
                            SetFromUntil(DateTime.Now, false);
                        }
                        else
                            SetFromUntil(Until.Subtract(new TimeSpan(this.N, 0, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNDaysBefore:
                    {
                        if (this.dateTimeQueryObject.Until == DateTime.Now)
                        {
                            SetFromUntil(DateTime.Now.Subtract(new TimeSpan(this.N, 0, 0, 0)), true);
                            SetFromUntil(DateTime.Now, false);
                        }
                        else
                            SetFromUntil(Until.Subtract(new TimeSpan(this.N, 0, 0, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNWeeksBefore:
                    {
                        if (this.dateTimeQueryObject.Until == DateTime.Now)
                        {
                            SetFromUntil(DateTime.Now.Subtract(new TimeSpan(7 * this.N, 0, 0, 0)), true);
                            SetFromUntil(DateTime.Now, false);
                        }
                        else
                            SetFromUntil(Until.Subtract(new TimeSpan(7 * this.N, 0, 0, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNMonthsBefore:
                    {
                        if (this.dateTimeQueryObject.Until == DateTime.Now)
                        {
                            // Both calls use the same anchor, and the isUntil call returns the
                            // anchor unchanged. Until therefore ends up equal to the anchor and
                            // From lands N months earlier.
                            SetFromUntil(CalculateLastNMonths(true, DateTime.Now, this.N), false);
                            SetFromUntil(CalculateLastNMonths(false, DateTime.Now, this.N), true);
                        }
                        else 
                        {
                            SetFromUntil(CalculateLastNMonths(true, this.dateTimeQueryObject.Until, this.N), false);
                            SetFromUntil(CalculateLastNMonths(false, this.dateTimeQueryObject.Until, this.N), true);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Update the current from and to date and time.
        /// In comparison to the CalculateFromUntil() method this method
        /// shows only date and time that given by the user. Resets the time to 0:00 if the shiftOffset is used
        /// for the current or past day.
        /// </summary>
        private void UpdateFromUntil()
        {
            DateTime now = DateTime.Now;
            int currentYear = now.Year;
            int currentMonth = now.Month;
            int currentDay = now.Day;
            switch (this.TimeBase)
            {
                case DateTimeQueryEnum.CurrentMonth:
                    {
                        SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0), true);
                        SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59), false);
                        break;
                    }
                case DateTimeQueryEnum.CurrentQuarter:
                    {
                        CalculateQuarter(true);
                        break;
                    }
                case DateTimeQueryEnum.CurrentWeek:
                    {
                        SetFromUntil(CalculateCurrentWeek(false), true);
                        SetFromUntil(CalculateCurrentWeek(true), false);
                        break;
                    }
                case DateTimeQueryEnum.CurrentYear:
                    {
                        SetFromUntil(new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0), true);
                        SetFromUntil(new DateTime(DateTime.Now.Year, 12, 31, 23, 59, 59), false);
                        break;
                    }
                case DateTimeQueryEnum.Today:
                    {
                        if (this.UseShiftOffset)
                        {
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddMinutes(this.ShiftOffset), true);
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).AddMinutes(this.ShiftOffset), false);
                        }
                        else
                        {
                            // Without the offset, the stored hour, minute and second are kept and
                            // only the date is moved to today. This keeps the times the user
                            // entered after a restore.
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dateTimeQueryObject.From.Hour, dateTimeQueryObject.From.Minute, dateTimeQueryObject.From.Second), true);
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dateTimeQueryObject.Until.Hour, dateTimeQueryObject.Until.Minute, dateTimeQueryObject.Until.Second), false);
                        }

                        break;
                    }
                case DateTimeQueryEnum.Yesterday:
                    {
                        if (this.UseShiftOffset)
                        {
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).Subtract(new TimeSpan(1, 0, 0, 0)).AddMinutes(this.ShiftOffset), true);

                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).Subtract(new TimeSpan(1, 0, 0, 0)).AddMinutes(this.ShiftOffset), false);
                        }
                        else
                        {
                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dateTimeQueryObject.From.Hour, dateTimeQueryObject.From.Minute, dateTimeQueryObject.From.Second).Subtract(new TimeSpan(1, 0, 0, 0)), true);

                            SetFromUntil(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, dateTimeQueryObject.Until.Hour, dateTimeQueryObject.Until.Minute, dateTimeQueryObject.Until.Second).Subtract(new TimeSpan(1, 0, 0, 0)), false);
                        }

                        break;
                    }
                case DateTimeQueryEnum.LastYear:
                    {
                        SetFromUntil(new DateTime(currentYear - 1, 1, 1, 0, 0, 0), true);
                        SetFromUntil(new DateTime(currentYear - 1, 12, 31, 23, 59, 59), false);
                        break;
                    }
                case DateTimeQueryEnum.LastQuarter:
                    {
                        CalculateQuarter(false);
                        break;
                    }
                case DateTimeQueryEnum.LastMonth:
                    {
                        CalculateLastMonth(currentYear, currentMonth);
                        break;
                    }
                case DateTimeQueryEnum.LastWeek:
                    {
                        SetFromUntil(CalculateLastWeek(true), true);
                        SetFromUntil(CalculateLastWeek(false), false);
                        break;
                    }
                case DateTimeQueryEnum.LastNDays:
                    {
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(this.N, 0, 0, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNHours:
                    {
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(this.N, 0, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNMinutes:
                    {
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(0, this.N, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNWeeks:
                    {
                        SetFromUntil(DateTime.Now.Subtract(new TimeSpan(7 * this.N, 0, 0, 0)), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNMonths:
                    {
                        SetFromUntil(CalculateLastNMonths(currentYear, currentMonth, this.N), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNYears:
                    {
                        SetFromUntil(new DateTime(currentYear - this.N, 1, 1, 0, 0, 0), true);
                        SetFromUntil(DateTime.Now, false);
                        break;
                    }
                case DateTimeQueryEnum.LastNMinutesBefore:
                    {
                        // In the LastN*Before modes, Until is left as stored and only From is derived
                        // from it.
                        SetFromUntil(Until.Subtract(new TimeSpan(0, this.N, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNHoursBefore:
                    {
                        SetFromUntil(Until.Subtract(new TimeSpan(this.N, 0, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNDaysBefore:
                    {
                        SetFromUntil(Until.Subtract(new TimeSpan(this.N, 0, 0, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNWeeksBefore:
                    {
                        SetFromUntil(Until.Subtract(new TimeSpan(7 * this.N, 0, 0, 0)), true);
                        break;
                    }
                case DateTimeQueryEnum.LastNMonthsBefore:
                    {
                        SetFromUntil(CalculateLastNMonths(true, this.dateTimeQueryObject.Until, this.N), false);
                        SetFromUntil(CalculateLastNMonths(false, this.dateTimeQueryObject.Until, this.N), true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Calculates the last N months starting from <paramref name="now" />.
        /// </summary>
        /// <param name="isUntil">Should the until date be calculated.</param>
        /// <param name="now">Starting date for the calculation.</param>
        /// <param name="lastNMonths">Amount of months to be computed from now.</param>
        /// <returns>DateTime object of N months ago.</returns>
        public DateTime CalculateLastNMonths(bool isUntil, DateTime now, int lastNMonths)
        {
            // Walks the month back across year boundaries. Example: month 3 with N 5 gives -2,
            // which becomes month 10 of the previous year. A negative N can yield a month above
            // 12, which DaysInMonth rejects.
            int month = now.Month - lastNMonths;
            int years = 0;
            while (month <= 0)
            {
                years++;
                month = 12 + month;
            }

            int year = now.Year - years;


            int daysInMonth = DateTime.DaysInMonth(year, month);
            // The day is clamped to the target month. Example: the 31st moved back to a 30-day
            // month becomes the 30th. The time of day is carried over unchanged.
            int day = now.Day > daysInMonth ? daysInMonth : now.Day;

            if (isUntil)
            {
                return now;
            }
            else
            {
                return new DateTime(year, month, day, now.Hour, now.Minute, now.Second);
            }

        }



        /// <summary>
        /// Calculates the last N calendar weeks
        /// </summary>
        /// <param name="weeks"> the amount of weeks</param>
        /// <param name="dateFrom">the FROM Date</param>
        /// <param name="dateUntil">the UNTIL Date</param>
        public void CalculateLastNCalendarWeeks(int weeks, out DateTime dateFrom, out DateTime dateUntil)
        {

            System.Globalization.Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;
            System.Globalization.DateTimeFormatInfo dfi = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            System.Globalization.CalendarWeekRule cwr = dfi.CalendarWeekRule;
            DayOfWeek fdow = dfi.FirstDayOfWeek;

            DateTime presumptiveLastYear = new DateTime(DateTime.Now.Year, 12, 31);

            int presumptiveWeekOfYear = cal.GetWeekOfYear(DateTime.Now, cwr, fdow) - weeks;
            int years = 0;
            while (presumptiveWeekOfYear < 0)
            {
                years++;
                presumptiveWeekOfYear = cal.GetWeekOfYear(presumptiveLastYear, cwr, fdow) + presumptiveWeekOfYear;
            }
            int lastYear = System.DateTime.Now.Year - years;
            dateFrom = FirstDateOfWeekISO8601(lastYear, presumptiveWeekOfYear);
            dateUntil = cal.AddWeeks(dateFrom, weeks);

        }



        /// <summary>
        /// Calculates the last N months starting from current month.
        /// </summary>
        /// <param name="currentYear">Current calendar year.</param>
        /// <param name="currentMonth">Current calendar month.</param>
        /// <param name="months">Amount of months to be computed from now.</param>
        /// <returns>DateTime object of current YEAR and N months ago.</returns>
        private DateTime CalculateLastNMonths(int currentYear, int currentMonth, int months)
        {
            // Same month wrap as the public overload, but the result is the first of that month at
            // 00:00:00. Example: month 2 with N 3 gives month 11 of the previous year, day 1.
            int month = currentMonth - months;
            int years = 0;
            while (month <= 0)
            {
                years++;
                month = 12 + month;
            }

            int year = currentYear - years;

            return new DateTime(year, month, 1, 0, 0, 0);
        }

        /// <summary>
        /// Calculates the last "N" days starting from the current day.
        /// </summary>
        /// <param name="currentYear">Current calendar year.</param>
        /// <param name="currentMonth">Current calendar month.</param>
        /// <param name="currentDay">Current day.</param>
        /// <param name="days">Amount of days to be computed from now.</param>
        /// <returns>DateTime object of current YEAR, current/past MONTH and N days ago.</returns>
        private DateTime CalculateLastNDays(int currentYear, int currentMonth, int currentDay, int days)
        {
            int year = currentYear;
            int month = currentMonth;
            int day = currentDay - days;
            int years = 0;

            while (day < 0)
            {
                years++;
                month--;

                if (month == 0)
                {
                    month = 12;
                    year--;
                }

                day = DateTime.DaysInMonth(year, month) + day;
            }

            int lastYear = currentYear - years;

            return new DateTime(lastYear, month, day, 0, 0, 0);
        }

        /// <summary>
        /// Calculates the date from/until bounds for the current week.
        /// </summary>
        /// <param name="isUntil">Set this to true to receive the until date bound, false for the from date bound.</param>
        /// <returns>DateTime object of the current calendar week.</returns>
        public DateTime CalculateCurrentWeek(bool isUntil)
        {
            System.Globalization.Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;
            System.Globalization.DateTimeFormatInfo dfi = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            System.Globalization.CalendarWeekRule cwr = dfi.CalendarWeekRule;
            DayOfWeek fdow = dfi.FirstDayOfWeek;

            int currentWeekOfYear = cal.GetWeekOfYear(DateTime.Now, cwr, fdow);
            int currentYear = DateTime.Now.Month == 1 && currentWeekOfYear == cal.GetWeekOfYear(new DateTime(DateTime.Now.Year - 1, 12, 31), cwr, fdow) ? DateTime.Now.Year - 1 : DateTime.Now.Year;
            DateTime fromDate = FirstDateOfWeek(currentYear, currentWeekOfYear, System.Globalization.CultureInfo.CurrentCulture);

            // Until is exactly seven days after the week start, which is the first moment of the
            // following week.
            if (isUntil)
                return fromDate.Add(new TimeSpan(7, 0, 0, 0));
            return fromDate;
        }

        private void CalculateQuarter(bool currentOrLast)
        {
            int currentYear = DateTime.Now.Year;
            int currentMonth = DateTime.Now.Month;

            // Quarters are fixed calendar quarters: January–March, April–June, July–September and
            // October–December. Each ends on its last day at 23:59:59.
            if (currentMonth >= 1 && currentMonth <= 3)
            {
                if (currentOrLast)
                {
                    SetFromUntil(new DateTime(currentYear, 1, 1, 0, 0, 0), true);
                    // March always has 31 days, so DaysInMonth here gives the same result as a
                    // literal.
                    SetFromUntil(new DateTime(currentYear, 3, DateTime.DaysInMonth(currentYear, 3), 23, 59, 59), false);
                }
                else
                {
                    // In the first quarter, the last quarter is October to December of the
                    // previous year.
                    SetFromUntil(new DateTime(currentYear - 1, 10, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear - 1, 12, 31, 23, 59, 59), false);
                }
            }
            else if (currentMonth >= 4 && currentMonth <= 6)
            {
                if (currentOrLast)
                {
                    SetFromUntil(new DateTime(currentYear, 4, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear, 6, 30, 23, 59, 59), false);
                }
                else
                {
                    SetFromUntil(new DateTime(currentYear, 1, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear, 3, DateTime.DaysInMonth(currentYear, 3), 23, 59, 59), false);
                }
            }
            else if (currentMonth >= 7 && currentMonth <= 9)
            {
                if (currentOrLast)
                {
                    SetFromUntil(new DateTime(currentYear, 7, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear, 9, 30, 23, 59, 59), false);
                }
                else
                {
                    SetFromUntil(new DateTime(currentYear, 4, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear, 6, 30, 23, 59, 59), false);
                }
            }
            else if (currentMonth >= 10 && currentMonth <= 12)
            {
                if (currentOrLast)
                {
                    SetFromUntil(new DateTime(currentYear, 10, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear, 12, 31, 23, 59, 59), false);
                }
                else
                {
                    SetFromUntil(new DateTime(currentYear, 7, 1, 0, 0, 0), true);
                    SetFromUntil(new DateTime(currentYear, 9, 30, 23, 59, 59), false);
                }
            }
        }

        private void CalculateLastMonth(int currentYear, int currentMonth)
        {
            if (currentMonth > 1)
            {
                int day;
                int lastMonth = currentMonth = currentMonth - 1;
                day = DateTime.DaysInMonth(currentYear, lastMonth);
                SetFromUntil(new DateTime(currentYear, lastMonth, 1, 0, 0, 0), true);
                SetFromUntil(new DateTime(currentYear, lastMonth, day, 23, 59, 59), false);
            }
            else    // CurrentMonth == 1
            {
                int day;
                // In January, last month is December of the previous year.
                const int LAST_MONTH = 12;
                day = System.DateTime.DaysInMonth(currentYear - 1, LAST_MONTH);
                SetFromUntil(new DateTime(currentYear - 1, LAST_MONTH, 1, 0, 0, 0), true);
                SetFromUntil(new DateTime(currentYear - 1, LAST_MONTH, day, 23, 59, 59), false);
            }
        }

        /// <summary>
        /// Calculates the date from/until bounds for the last week.
        /// </summary>
        /// <param name="isFrom">Set this to true to receive the from date bound, false for the until date bound.</param>
        /// <returns>DateTime object of the last calendar week.</returns>
        public DateTime CalculateLastWeek(bool isFrom)
        {
            System.Globalization.Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;
            System.Globalization.DateTimeFormatInfo dfi = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            System.Globalization.CalendarWeekRule cwr = dfi.CalendarWeekRule;
            DayOfWeek fdow = dfi.FirstDayOfWeek;

            int currentWeekOfYear = cal.GetWeekOfYear(DateTime.Now, cwr, fdow);
            int currentYear = DateTime.Now.Month == 1 && currentWeekOfYear == cal.GetWeekOfYear(new DateTime(DateTime.Now.Year - 1, 12, 31), cwr, fdow) ? DateTime.Now.Year - 1 : DateTime.Now.Year;
            DateTime fromDate = FirstDateOfWeek(currentYear, currentWeekOfYear, System.Globalization.CultureInfo.CurrentCulture);

            if (isFrom)
            {
                // Last week runs from seven days before the start of the current week up to that
                // start.
                return fromDate.Subtract(new TimeSpan(7, 0, 0, 0));
            }
            return fromDate;
        }
        private DateTime FirstDateOfWeekISO8601(int year, int weekOfYear)
        {
            DateTime Jan1 = new DateTime(year, 1, 1);
            // The difference to Thursday lies between -4 and 3 days, so firstThursday is the
            // Thursday in the week containing 1 January.
            int daysOffset = (int)DayOfWeek.Thursday - (int)Jan1.DayOfWeek;

            DateTime firstThursday = Jan1.AddDays(daysOffset);

            System.Globalization.Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;

            int firstWeek = cal.GetWeekOfYear(firstThursday, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            int weekNum = weekOfYear;
            if (firstWeek == 1)
            {
                weekNum -= 1;
            }

            // Going back three days from a Thursday lands on the Monday. When firstThursday is in
            // week 1, week 1 maps to firstThursday minus three days and each later week adds seven
            // days.
            return firstThursday.AddDays(weekNum * 7 - 3);
        }

        private DateTime FirstDateOfWeek(int year, int weekOfYear, System.Globalization.CultureInfo ci)
        {
            DateTime july1 = new DateTime(year, 7, 1);

            while (july1.DayOfWeek != ci.DateTimeFormat.FirstDayOfWeek)
                july1 = july1.AddDays(1);

            int firstWeek = ci.Calendar.GetWeekOfYear(july1, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);

            int weekNum = weekOfYear - firstWeek;

            return july1.AddDays(weekNum * 7);
        }
        #endregion Convenience Methods

        public override void RestoreSettings()
        {
            // Runs only while nothing is selected yet, so repeated restores leave a user's choice
            // alone.
            if (EnumValues != null && SelectedEnum == null)
            {
                // Writes the backing field rather than SelectedEnum, so the TimeBase setter and
                // its CalculateFromUntil do not run. UpdateFromUntil then refreshes the bounds
                // while keeping the restored time of day where it can.
                selectedEnum = EnumValues.Where(i => i.EnumName == this.TimeBase.ToString()).First();
                OnPropertyChanged("SelectedEnum");

                UpdateFromUntil();
            }
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();

            // Runs after the base update so the enum captions are refreshed in the language just
            // set.
            UpdateEnumValues();
        }

        /// <summary>
        /// Attaches the given <paramref name="eventHandler"/> to the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged += eventHandler;
        }

        /// <summary>
        /// Detaches the given <paramref name="eventHandler" /> from the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            this.PropertyChanged -= eventHandler;
        }
    }
}
