/*
 * Time-range choices: a fixed DateTime or Day, named current and previous periods, and LastN and
 * LastN…Before ranges. With no explicit values, member order sets each integer, and DateTime (0)
 * is the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum DateTimeQueryEnum
    {
        DateTime,
        Day,
        Today,
        CurrentWeek,
        CurrentMonth,
        CurrentQuarter,
        CurrentYear,
        Yesterday,
        LastWeek,
        LastMonth,
        LastQuarter,
        LastYear,
        LastNMinutes,
        LastNHours,
        LastNDays,
        LastNWeeks,
        LastNMonths,
        LastNYears,
        LastNMinutesBefore,
        LastNHoursBefore,
        LastNDaysBefore,
        LastNWeeksBefore,
        LastNMonthsBefore
    }
}
