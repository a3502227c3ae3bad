// Stands in for the EPiServer host: an in-memory log of what an operation did, by action.
namespace EPiServer.Util;

/// <summary>Messages logged per action.</summary>
public class StatusInfo
{
    public enum StatusInfoAction
    {
        Save,
    }

    private readonly Dictionary<StatusInfoAction, List<string>> _log = [];

    public IList<string> GetInformationLog(StatusInfoAction action) =>
        _log.TryGetValue(action, out var messages) ? messages : [];

    internal void Add(StatusInfoAction action, string message)
    {
        if (!_log.TryGetValue(action, out var messages)) _log[action] = messages = [];
        messages.Add(message);
    }
}
