// Stands in for the EPiServer host: the database executor (no database; actions run in memory) and date limits.
namespace EPiServer.Data;

/// <summary>Runs work against the host's store.</summary>
public interface IDatabaseExecutor
{
    /// <summary>
    /// Runs the action; when it throws, the content type stores (types, availability, property and validation
    /// settings) are put back as they were. The content store is not.
    /// </summary>
    void ExecuteTransaction(Action action);
}

/// <summary>A store a transaction puts back when its action throws.</summary>
internal interface ITransactionalStore
{
    /// <summary>Takes the state of the store; the returned action puts it back.</summary>
    Action Snapshot();
}

internal sealed class DatabaseExecutor(params ITransactionalStore[] stores) : IDatabaseExecutor
{
    public void ExecuteTransaction(Action action)
    {
        var restores = stores.Select(s => s.Snapshot()).ToList();
        try
        {
            action();
        }
        catch
        {
            restores.ForEach(restore => restore());
            throw;
        }
    }

    /// <summary>Takes the entries of a store whose values are replaced, never changed, by a save.</summary>
    internal static Action Snapshot<TKey, TValue>(Dictionary<TKey, TValue> store) where TKey : notnull
    {
        var entries = store.ToList();
        return () =>
        {
            store.Clear();
            foreach (var (key, value) in entries) store[key] = value;
        };
    }
}

/// <summary>The dates the host's store can hold.</summary>
public static class DateTimeConverter
{
    public static DateTime MinValue { get; } = new(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public static DateTime MaxValue { get; } = new(9999, 12, 31, 23, 59, 59, DateTimeKind.Utc);
}

/// <summary>A repository that keeps a cache of what it loads.</summary>
public interface ICachedRepository
{
    void ClearCache();
}
