using Dalnonix.Cms.Preview1;

namespace Dalnonix.Cms;

internal static class EnumerableExtensions
{
	/// <summary>
	/// Returns an <see cref="IPagedEnumerable{T}"/> with the elements of an <see cref="IEnumerable{T}"/>, limited by <see cref="ListOptions.PageSize"/>, optionally skipping already seen pages using <see cref="ListOptions.PageIndex"/>.
	/// </summary>
	/// <param name="completeCollection">A collection of elements.</param>
	/// <param name="options">The paging options.</param>
	public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> completeCollection, ListOptions options)
	{
		return completeCollection.SlicePage(options.PageSize, options.PageIndex);
	}
	public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> completeCollection, int pageSize, int pageIndex)
	{
		// Count is -1 when it cannot be had without enumerating, so the source is not enumerated
		// for a count.
		var itemCount = completeCollection.TryGetNonEnumeratedCount(out var count) ? count : -1;
		return completeCollection.SlicePage(pageSize, pageIndex, itemCount);
	}

	public static IPagedEnumerable<T> SlicePage<T>(
		this IEnumerable<T> completeCollection,
		int pageSize,
		int pageIndex,
		int itemCount)
	{
		// Example: page size 20, page index 2 skips 40 items and takes the next 20; page index 0
		// skips nothing.
		if (pageIndex > 0)
		{
			// The product can overflow int for large inputs; callers bound both values through
			// VerifyListOptions.
			completeCollection = completeCollection.Skip(pageIndex * pageSize);
		}
		completeCollection = completeCollection.Take(pageSize);
		// Skip and Take are deferred, so the source is enumerated only when the page is.
		return PagedEnumerable.Create(completeCollection, pageIndex, pageSize, itemCount);
	}

	/// <summary>
	/// Adds the elements of the specified collection to the end of the <see cref="ICollection{T}"/>.
	/// </summary>
	/// <typeparam name="T">The type of elements in the collection.</typeparam>
	/// <param name="collection">The collection to be added to.</param>
	/// <param name="items">The items to add to the collection.</param>
	public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
	{
		foreach (var item in items)
		{
			collection.Add(item);
		}
	}

	public static IReadOnlyList<T> ToReadOnlyList<T>(this ICollection<T> collection)
	{
		// Copies into a new list, so later changes to the source are not seen.
		return collection.ToList().AsReadOnly();
	}
	public static IReadOnlySet<T> ToReadOnlySet<T>(this ICollection<T> collection, IEqualityComparer<T>? comparer = null)
	{
		// The set is copied and only read access is exposed; duplicates collapse under the given
		// comparer or the default one.
		return new ReadOnlyHashSet<T>(collection.ToHashSet(comparer));
	}

	private class ReadOnlyHashSet<T>(HashSet<T> set) : IReadOnlySet<T>
	{
		public int Count => set.Count;

		public bool Contains(T item) => set.Contains(item);
		public IEnumerator<T> GetEnumerator() => set.GetEnumerator();
		public bool IsProperSubsetOf(IEnumerable<T> other) => set.IsProperSubsetOf(other);
		public bool IsProperSupersetOf(IEnumerable<T> other) => set.IsProperSupersetOf(other);
		public bool IsSubsetOf(IEnumerable<T> other) => set.IsSubsetOf(other);
		public bool IsSupersetOf(IEnumerable<T> other) => set.IsSupersetOf(other);
		public bool Overlaps(IEnumerable<T> other) => set.Overlaps(other);
		public bool SetEquals(IEnumerable<T> other) => set.SetEquals(other);
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
