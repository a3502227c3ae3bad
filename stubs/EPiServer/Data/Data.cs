// Stands in for the EPiServer host: the database executor (no database; actions run in memory) and date limits.
namespace EPiServer.Data;

/// <summary>Runs work against the host's store.</summary>
public interface IDatabaseExecutor
{
    /// <summary>Runs the action. The store is in memory, so nothing is rolled back when it throws.</summary>
    void ExecuteTransaction(Action action);
}

internal sealed class DatabaseExecutor : IDatabaseExecutor
{
    public void ExecuteTransaction(Action action) => action();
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
