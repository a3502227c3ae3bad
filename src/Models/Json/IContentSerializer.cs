using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Dalnonix.Cms.Preview1.Content.Models.Json
{
    /// <summary>
    /// Writes and reads the content models (and pages of them) as camelCase JSON.
    /// </summary>
    public interface IContentSerializer
    {
        /// <summary>The options used to read, and by default to write.</summary>
        JsonSerializerOptions JsonSerializerOptions { get; }

        string Serialize<T>(T definition, ContentSerializerOptions? options = null);

        Task SerializeAsync<T>(Stream utf8stream, T model, ContentSerializerOptions? options = null, CancellationToken cancellationToken = default);

        T? Deserialize<T>(string json);

        ValueTask<T?> DeserializeAsync<T>(Stream utf8stream, CancellationToken cancellationToken = default);

        JsonContent CreateJsonContent<T>(T value, MediaTypeHeaderValue? mediaType = null);
    }

    /// <summary>
    /// Options of one write of <see cref="IContentSerializer"/>.
    /// </summary>
    public sealed record ContentSerializerOptions
    {
        /// <summary>Whether the JSON is indented.</summary>
        public bool WriteIndented { get; init; }
    }
}
