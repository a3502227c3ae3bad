// Stands in for the EPiServer host: caches and data store names, as plain in-memory dictionaries.
namespace EPiServer.Data.Cache
{
    /// <summary>Named caches.</summary>
    public class CacheProvider
    {
        private readonly Dictionary<string, Dictionary<object, object?>> _stores = new(StringComparer.Ordinal);

        public void ClearStore(string storeName) => _stores.Remove(storeName);
    }
}

namespace EPiServer.Data.Dynamic
{
    /// <summary>Names the store that keeps objects of a type.</summary>
    public class DynamicDataStoreFactory
    {
        public string GetStoreNameForType(Type type) => type.FullName ?? type.Name;
    }

    /// <summary>Marks a class kept in a data store.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EPiServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyRemapStore { get; set; }
    }
}

namespace EPiServer.Data.Entity
{
    /// <summary>An object handed out read-only, with a writable copy on request.</summary>
    public interface IReadOnly
    {
        bool IsReadOnly { get; }
        object CreateWritableClone();
    }
}

namespace EPiServer.Framework.Cache
{
    /// <summary>Values kept for the current context.</summary>
    public class ContextCache
    {
        private readonly Dictionary<string, object?> _items = new(StringComparer.Ordinal);

        public object? this[string key]
        {
            get => _items.GetValueOrDefault(key);
            set => _items[key] = value;
        }
    }
}
