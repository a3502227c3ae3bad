namespace Dalnonix.Cms.Preview1;

/// <summary>
/// One page of a larger sequence; enumerating it enumerates <see cref="Items"/>.
/// </summary>
public interface IPagedEnumerable<out T> : IEnumerable<T>
{
	/// <summary>The items on this page.</summary>
	IEnumerable<T> Items { get; }

	/// <summary>The zero-based index of this page.</summary>
	int PageIndex { get; }

	/// <summary>The largest number of items a page holds.</summary>
	int PageSize { get; }

	/// <summary>The number of items on all pages, or -1 when unknown.</summary>
	int TotalItemCount { get; }
}
