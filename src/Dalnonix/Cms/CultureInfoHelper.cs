/*
 * Builds CultureInfo objects from names, accepting a null or empty name as the invariant culture
 * only when the caller allows it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Dalnonix.Cms;

internal static class CultureInfoHelper
{
	public static bool TryGetCulture(string? name, [MaybeNullWhen(false)] out CultureInfo culture) => TryGetCulture(name, mayBeInvariant: false, out culture);
	public static bool TryGetCulture(string? name, bool mayBeInvariant, [MaybeNullWhen(false)] out CultureInfo culture)
	{
		if (string.IsNullOrEmpty(name))
		{
			if (mayBeInvariant)
			{
				culture = CultureInfo.InvariantCulture;
				return true;
			}
		}
		else
		{
			try
			{
				// Passing false for useUserOverride keeps the user's regional settings out of the
				// culture data.
				culture = new CultureInfo(name, false);
				return true;
			}
			catch (CultureNotFoundException)
			{
			}
		}

		// Reached for an empty name that may not be invariant, and for an unknown name.
		culture = default;
		return false;
	}

	public static bool IsValidName(string? name, bool mayBeInvariant = false)
	{
		if (string.IsNullOrEmpty(name))
		{
			return mayBeInvariant;
		}

		try
		{
			// Only whether construction throws matters, so the instance is discarded.
			_ = new CultureInfo(name, false);
			return true;
		}
		catch (CultureNotFoundException)
		{
		}

		return false;
	}
}
