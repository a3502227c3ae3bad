namespace Dalnonix.Cms.Preview1;

/// <summary>
/// Error messages of a model, by member path (for example "properties.title").
/// </summary>
public sealed class ModelErrorDictionary : Dictionary<string, string[]>
{
	/// <summary>Adds a message to those of the member.</summary>
	public void Append(string key, string message) => Append(key, [message]);

	/// <summary>Adds messages to those of the member.</summary>
	public void Append(string key, IEnumerable<string> messages)
		=> this[key] = TryGetValue(key, out var existing) ? [.. existing, .. messages] : [.. messages];
}
