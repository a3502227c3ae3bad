/*
 * Argument checks that throw standard argument exceptions, taking parameter names from
 * CallerArgumentExpression when callers omit them.
 */
using System.Runtime.CompilerServices;
using Dalnonix.Cms.Preview1;

namespace Dalnonix.Cms.Problems;

internal static class Guard
{
	public static void VerifyListOptions(
		ListOptions options,
		[CallerArgumentExpression(nameof(options))] string? paramName = null)
	{
		ArgumentNullException.ThrowIfNull(options, paramName);

		// The allowed range runs from 0 to 10000 inclusive.
		if (options.PageIndex is < 0 or > 10000)
			throw new ArgumentOutOfRangeException(paramName,
				$"The field {nameof(options.PageIndex)} must be between 0 and 10000.");

		// A page size must be at least 1, so an empty page cannot be requested.
		if (options.PageSize is < 1 or > 10000)
			throw new ArgumentOutOfRangeException(paramName,
				$"The field {nameof(options.PageSize)} must be between 1 and 10000.");
	}

	public static void ThrowIfNullValues<TKey, TValue>(IDictionary<TKey, TValue> dictionary,
		[CallerArgumentExpression(nameof(dictionary))] string? paramName = null)
	{
		ArgumentNullException.ThrowIfNull(dictionary, paramName);

		// When no value is null, FirstOrDefault returns a default pair whose key is null, so the
		// string pattern fails and nothing is thrown.
		if (dictionary.FirstOrDefault(x => x.Value is null).Key is string key)
		{
			throw new ArgumentException($"The dictionary has an entry with key '{key}' that has a value that is null.", paramName);
		}
	}

	/// <summary>
	/// paramName and valueName both default to the same argument expression, so the message
	/// normally repeats the parameter text.
	/// </summary>
	public static void ThrowIfNegative(int argument,
		[CallerArgumentExpression(nameof(argument))] string? paramName = null,
		[CallerArgumentExpression(nameof(argument))] string? valueName = null)
	{
		if (argument < 0) { throw new ArgumentOutOfRangeException(paramName, (valueName ?? paramName) + " cannot be a negative value."); }
	}
	public static void ThrowIfZeroOrNegative(int argument,
		[CallerArgumentExpression(nameof(argument))] string? paramName = null,
		[CallerArgumentExpression(nameof(argument))] string? valueName = null)
	{
		// Zero is rejected here as well as negative values.
		if (argument < 1) { throw new ArgumentOutOfRangeException(paramName, (valueName ?? paramName) + " must be a positive value."); }
	}
}
