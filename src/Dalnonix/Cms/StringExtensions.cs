namespace Dalnonix.Cms;

internal static class StringExtensions
{
	/// <summary>
	/// Returns null if the target string is empty of ""!
	/// </summary>
	/// <param name="s">The target string</param>
	/// <returns>The target string or null.</returns>
	public static string? EmptyToNull(this string s)
	{
		// Both null and empty input give null.
		return string.IsNullOrEmpty(s) ? null : s;
	}
}
