/*
 * Models one weekday's time window for data binding. It starts at 17:00–22:00. Setting StartTime
 * or EndTime through SetProperty reruns UpdateProperties, which recomputes IsValid and TimeRange,
 * and the constructor runs it once so the text is filled from the start.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Globalization;

namespace ZenriVel.Tray.SDCards;

public partial class DaySchedule : ObservableObject
{
	#region Member variables
	private readonly DayOfWeek _dayOfWeek;
	private readonly string _dayName;
	[ObservableProperty]
	private string _timeRange = null!;
	[ObservableProperty]
	private bool _isSelected;
	[ObservableProperty]
	private bool _isValid;
	private TimeSpan _endTime = TimeSpan.FromHours(22);
	private TimeSpan _startTime = TimeSpan.FromHours(17);
	#endregion

	#region Constructor
	public DaySchedule(DayOfWeek dayOfWeek)
	{
		_dayOfWeek	= dayOfWeek;
		_dayName	= DateTimeFormatInfo.CurrentInfo.GetDayName(dayOfWeek);
		UpdateProperties();
	}
	#endregion

	#region Properties

	public DayOfWeek DayOfWeek
	{
		get => _dayOfWeek;
	}

	public string DayName
	{
		get => _dayName;
	}

	public TimeSpan StartTime
	{
		get => _startTime;
		set
		{
			if (SetProperty(ref _startTime, value))
			{
				UpdateProperties();
			}
		}
	}

	public TimeSpan EndTime
	{
		get => _endTime;
		set
		{
			if (SetProperty(ref _endTime, value))
			{
				UpdateProperties();
			}
		}
	}
	#endregion

	private void UpdateProperties()
	{
		// A window is valid when the two times differ and the end is at most 24 hours. A start
		// later than the end still counts as valid.
		IsValid = _startTime != _endTime && _endTime <= TimeSpan.FromHours(24);

		if (IsValid)
		{
			DateTime startDateTime	= DateTime.Today + StartTime;
			DateTime endDateTime	= DateTime.Today + EndTime;

			// With the defaults this gives "05:00 PM - 10:00 PM" under a culture that has AM/PM
			// designators.
			TimeRange = $"{startDateTime:hh:mm tt} - {endDateTime:hh:mm tt}";
		}
		else
		{
			TimeRange = "Invalid";
		}

	}
}
