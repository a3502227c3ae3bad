/*
 * Converts DateTime values to UTC DateTimeOffset timestamps, passing MinValue and MaxValue through
 * as sentinels, and cuts sub-second ticks from offsets.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dalnonix.Cms;

internal static class DateTimeExtensions
{
	public static DateTimeOffset ToTimeStamp(this DateTime? dateTime)
	{
		// A missing value becomes MinValue here, whereas ToDateTimeOffset returns null for it.
		if (!dateTime.HasValue)
			return DateTimeOffset.MinValue;

		return ToTimeStamp(dateTime.Value);
	}

	/// <inheritdoc cref="ToTimeStamp(DateTime?)"/>
	public static DateTimeOffset ToTimeStamp(this DateTime dateTime)
	{
		// The sentinels are returned directly instead of being shifted by the time zone
		// conversion.
		return dateTime == DateTime.MinValue
			? DateTimeOffset.MinValue
			: dateTime == DateTime.MaxValue
				? DateTimeOffset.MaxValue
				: new DateTimeOffset(dateTime.ToUniversalTime(), TimeSpan.Zero);
	}

	[return: NotNullIfNotNull(nameof(dateTime))]
	public static DateTimeOffset? ToDateTimeOffset(this DateTime? dateTime)
	{
		if (!dateTime.HasValue)
			return null;

		// ToUniversalTime treats Unspecified as local time, so marking it Utc keeps the clock
		// value unchanged.
		if (dateTime.Value.Kind == DateTimeKind.Unspecified)
		{
			dateTime = DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Utc);
		}

		return ToTimeStamp(dateTime);
	}

	/// <summary>
	/// Truncates the millisecond part.
	/// </summary>
	/// <param name="dateTime">The <see cref="DateTimeOffset"/> to truncate.</param>
	/// <returns>The truncated <see cref="DateTimeOffset"/>.</returns>
	[return: NotNullIfNotNull(nameof(dateTime))]
	public static DateTimeOffset? TruncateMilliseconds(this DateTimeOffset? dateTime)
	{
		if (!dateTime.HasValue)
		{
			return null;
		}

		// For 12:00:05.750 the ticks modulo 10,000,000 are 7,500,000, and subtracting them gives
		// 12:00:05.000.
		return dateTime.Value.AddTicks(-(dateTime.Value.Ticks % TimeSpan.TicksPerSecond));
	}

	/// <inheritdoc cref="TruncateMilliseconds(DateTimeOffset?)"/>
	public static DateTimeOffset TruncateMilliseconds(this DateTimeOffset dateTime)
	{
		return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
	}
}
