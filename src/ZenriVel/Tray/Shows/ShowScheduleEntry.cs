/*
 * Holds one bindable show schedule entry: a time-of-day window, an optional date range and seven
 * day flags, with change notifications raised by the toolkit's generated properties and by
 * SetProperty. It can be built from the shared ScheduleEntry (DateOnly/TimeOnly), copied from
 * another entry, or made from preset evening schedules. Times are clamped to 0:00–24:00 on every
 * set. The day selection is stored only as the seven flags, which DaysOfWeek reads and writes.
 * Equality and hashing compare values and ignore Id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenriVel.DotNetShared.Shows;

namespace ZenriVel.Tray.Shows;

public sealed partial class ShowScheduleEntry : ObservableObject, IEquatable<ShowScheduleEntry>
{
	public static readonly TimeSpan MinTime = new(0, 0, 0);
	/// <summary>
	/// The upper bound is 24:00 rather than 23:59:59, so an end time can cover the whole day.
	/// </summary>
	public static readonly TimeSpan MaxTime = new(24, 0, 0);

	public static readonly TimeSpan DefaultWeekdayStartTime = new(17, 0, 0);
	public static readonly TimeSpan DefaultWeekdayEndTime = new(22, 0, 0);
	public static readonly TimeSpan DefaultWeekendStartTime = new(17, 0, 0);
	public static readonly TimeSpan DefaultWeekendEndTime = new(23, 0, 0);

	/// <summary>
	/// Only the parameterless constructor makes a new Guid. Conversion and copying keep the
	/// source's Id, so a copy stays linked to its origin while still comparing by value.
	/// </summary>
	private readonly Guid _id;

	private TimeSpan _startTime;
	private TimeSpan _endTime;

	[ObservableProperty]
	private DateTime? _startDate;
	[ObservableProperty]
	private DateTime? _endDate;

	[ObservableProperty]
	private bool _includeSunday;
	[ObservableProperty]
	private bool _includeMonday;
	[ObservableProperty]
	private bool _includeTuesday;
	[ObservableProperty]
	private bool _includeWednesday;
	[ObservableProperty]
	private bool _includeThursday;
	[ObservableProperty]
	private bool _includeFriday;
	[ObservableProperty]
	private bool _includeSaturday;

	/// <summary>
	/// Starts as a whole-day, every-day entry with no date limits.
	/// </summary>
	public ShowScheduleEntry()
	{
		_startTime = MinTime;
		_endTime = MaxTime;

		_includeSunday = true;
		_includeMonday = true;
		_includeTuesday = true;
		_includeWednesday = true;
		_includeThursday = true;
		_includeFriday = true;
		_includeSaturday = true;

		_id = Guid.NewGuid();
	}

	public ShowScheduleEntry(ScheduleEntry entry)
	{
		_startTime = MinTime;
		_endTime = MaxTime;

		_includeSunday = true;
		_includeMonday = true;
		_includeTuesday = true;
		_includeWednesday = true;
		_includeThursday = true;
		_includeFriday = true;
		_includeSaturday = true;

		_id = entry.Id;

		// Dates become local-midnight DateTime values, and null dates stay null.
		StartDate = entry.StartDate?.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local);
		EndDate = entry.EndDate?.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local);

		StartTime = entry.StartTime.ToTimeSpan();
		// The shared end of day, TimeOnly.MaxValue, is 24:00 here.
		EndTime = entry.EndTime == TimeOnly.MaxValue ? MaxTime : entry.EndTime.ToTimeSpan();

		// The setter overwrites all seven defaults, so any day absent from entry.DaysOfWeek ends
		// up false.
		DaysOfWeek = entry.DaysOfWeek;
	}

	public ShowScheduleEntry(ShowScheduleEntry other)
	{
		_startTime = MinTime;
		_endTime = MaxTime;

		_includeSunday = true;
		_includeMonday = true;
		_includeTuesday = true;
		_includeWednesday = true;
		_includeThursday = true;
		_includeFriday = true;
		_includeSaturday = true;

		_id = other._id;

		StartDate = other.StartDate;
		EndDate = other.EndDate;

		StartTime = other.StartTime;
		EndTime = other.EndTime;
		// This reads the other entry's flags through its getter and sets this entry's flags to
		// match.
		DaysOfWeek = other.DaysOfWeek;
	}

	public Guid Id => _id;

	public static ShowScheduleEntry CreateDefault()
	{
		return new ShowScheduleEntry
		{
			StartTime = DefaultWeekdayStartTime,
			EndTime = DefaultWeekdayEndTime,
			DaysOfWeek = new[]
			{
				DayOfWeek.Sunday,
				DayOfWeek.Monday,
				DayOfWeek.Tuesday,
				DayOfWeek.Wednesday,
				DayOfWeek.Thursday,
				DayOfWeek.Friday,
				DayOfWeek.Saturday
			}
		};
	}

	/// <summary>
	/// This "weekday" preset covers Sunday through Thursday. The weekend preset takes Friday and
	/// Saturday and ends at 23:00 instead of 22:00.
	/// </summary>
	public static ShowScheduleEntry CreateDefaultWeekdays()
	{
		return new ShowScheduleEntry
		{
			StartTime = DefaultWeekdayStartTime,
			EndTime = DefaultWeekdayEndTime,
			DaysOfWeek = new[]
			{
				DayOfWeek.Sunday,
				DayOfWeek.Monday,
				DayOfWeek.Tuesday,
				DayOfWeek.Wednesday,
				DayOfWeek.Thursday
			}
		};
	}

	public static ShowScheduleEntry CreateDefaultWeekend()
	{
		return new ShowScheduleEntry
		{
			StartTime = DefaultWeekendStartTime,
			EndTime = DefaultWeekendEndTime,
			DaysOfWeek = new[]
			{
				DayOfWeek.Friday,
				DayOfWeek.Saturday
			}
		};
	}

	public TimeSpan StartTime
	{
		get => _startTime;
		set => SetProperty(ref _startTime, ValidateTimeSpan(value));
	}

	public TimeSpan EndTime
	{
		get => _endTime;
		set => SetProperty(ref _endTime, ValidateTimeSpan(value));
	}

	/// <summary>
	/// Out-of-range values are clamped, not rejected. For example, -1h becomes 0:00, and 1 day 2h
	/// (26h) becomes 24:00.
	/// </summary>
	private static TimeSpan ValidateTimeSpan(TimeSpan value)
	{
		if (value < MinTime)
		{
			return MinTime;
		}

		if (value > MaxTime)
		{
			return MaxTime;
		}

		return value;
	}

	/// <summary>
	/// The getter is a lazy iterator, so each enumeration reads the current flags, always in
	/// Sunday-to-Saturday order. In the setter, duplicate days are ignored, an empty sequence
	/// clears every flag, and the sequence is scanned once per day.
	/// </summary>
	public IEnumerable<DayOfWeek> DaysOfWeek
	{
		get
		{
			if (IncludeSunday)
			{
				yield return DayOfWeek.Sunday;
			}

			if (IncludeMonday)
			{
				yield return DayOfWeek.Monday;
			}

			if (IncludeTuesday)
			{
				yield return DayOfWeek.Tuesday;
			}

			if (IncludeWednesday)
			{
				yield return DayOfWeek.Wednesday;
			}

			if (IncludeThursday)
			{
				yield return DayOfWeek.Thursday;
			}

			if (IncludeFriday)
			{
				yield return DayOfWeek.Friday;
			}

			if (IncludeSaturday)
			{
				yield return DayOfWeek.Saturday;
			}
		}

		set
		{
			IncludeSunday = value.Contains(DayOfWeek.Sunday);
			IncludeMonday = value.Contains(DayOfWeek.Monday);
			IncludeTuesday = value.Contains(DayOfWeek.Tuesday);
			IncludeWednesday = value.Contains(DayOfWeek.Wednesday);
			IncludeThursday = value.Contains(DayOfWeek.Thursday);
			IncludeFriday = value.Contains(DayOfWeek.Friday);
			IncludeSaturday = value.Contains(DayOfWeek.Saturday);
		}
	}

	public override bool Equals(object? obj) => Equals(obj as ShowScheduleEntry);

	public override int GetHashCode()
	{
		// The day part is a bit mask with bit n for DayOfWeek n. For example, Friday and Saturday
		// give 32 | 64 = 96. Id is left out so the hash matches Equals.
		return StartTime.GetHashCode() ^ EndTime.GetHashCode() ^ StartDate.GetHashCode() ^ EndDate.GetHashCode()
			^ DaysOfWeek.Aggregate(0, (hash, day) => hash | (1 << (int)day));
	}

	public bool Equals(ShowScheduleEntry? other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		// SequenceEqual is sufficient because both getters yield days in the same fixed order, so
		// equal flag sets always produce equal sequences.
		return Equals(StartTime, other.StartTime)
			&& Equals(EndTime, other.EndTime)
			&& Equals(StartDate, other.StartDate)
			&& Equals(EndDate, other.EndDate)
			&& DaysOfWeek.SequenceEqual(other.DaysOfWeek);
	}
}
