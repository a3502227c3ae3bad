using System.Collections;

namespace Dalnonix.Cms.Preview1;

/// <summary>
/// Creates and maps <see cref="IPagedEnumerable{T}"/> instances.
/// </summary>
public static class PagedEnumerable
{
	/// <summary>
	/// Wraps the items of one page; the items are not enumerated here.
	/// </summary>
	public static IPagedEnumerable<T> Create<T>(this IEnumerable<T> items, int pageIndex, int pageSize, int totalItemCount)
		=> new Page<T>(items ?? throw new ArgumentNullException(nameof(items)), pageIndex, pageSize, totalItemCount);

	/// <summary>
	/// An empty first page with a total of zero.
	/// </summary>
	public static IPagedEnumerable<T> Empty<T>() => Create(Array.Empty<T>(), 0, 0, 0);

	/// <summary>
	/// Maps the items of a page and keeps its paging values.
	/// </summary>
	public static IPagedEnumerable<TResult> Select<T, TResult>(this IPagedEnumerable<T> source, Func<T, TResult> selector)
		=> Create(Enumerable.Select(source.Items, selector), source.PageIndex, source.PageSize, source.TotalItemCount);

	private sealed class Page<T>(IEnumerable<T> items, int pageIndex, int pageSize, int totalItemCount) : IPagedEnumerable<T>
	{
		public IEnumerable<T> Items => items;
		public int PageIndex => pageIndex;
		public int PageSize => pageSize;
		public int TotalItemCount => totalItemCount;
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
