using System.Globalization;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions
{
    /// <summary>
    /// The values a property may take, by display name.
    /// </summary>
    public interface IEnumerationSettings<T>
    {
        /// <summary>The values written in the invariant culture.</summary>
        IEnumerable<KeyValuePair<string, string>> StringValues { get; }
    }

    /// <inheritdoc cref="IEnumerationSettings{T}"/>
    public sealed class EnumerationSettings<T> : IEnumerationSettings<T>
    {
        /// <summary>
        /// Reads the values from their invariant-culture text, by display name.
        /// </summary>
        public EnumerationSettings(IEnumerable<KeyValuePair<string, string>> stringValues)
        {
            foreach (var (name, value) in stringValues ?? throw new ArgumentNullException(nameof(stringValues)))
            {
                Values[name] = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        [JsonConstructor]
        private EnumerationSettings()
        {
        }

        public IDictionary<string, T> Values { get; init; } = new Dictionary<string, T>();

        IEnumerable<KeyValuePair<string, string>> IEnumerationSettings<T>.StringValues
            => Values.Select(x => KeyValuePair.Create(x.Key, Convert.ToString(x.Value, CultureInfo.InvariantCulture) ?? string.Empty));
    }
}
