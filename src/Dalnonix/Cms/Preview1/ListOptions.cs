namespace Dalnonix.Cms.Preview1;

/// <summary>
/// Paging options of a list request.
/// </summary>
public record ListOptions
{
	/// <summary>The zero-based index of the page to return.</summary>
	public int PageIndex { get; init; }

	/// <summary>The largest number of items to return.</summary>
	public int PageSize { get; init; } = 100;
}
