// Stands in for the EPiServer host: the in-memory log of an import.
using EPiServer.Util;

namespace EPiServer.Core.Transfer;

/// <summary>Errors, warnings and status of an import.</summary>
public interface ITransferLog
{
    IList<string> Errors { get; }
    IList<string> Warnings { get; }
    StatusInfo Status { get; }
}

internal sealed class TransferLog : ITransferLog
{
    public IList<string> Errors { get; } = new List<string>();
    public IList<string> Warnings { get; } = new List<string>();
    public StatusInfo Status { get; } = new();
}
