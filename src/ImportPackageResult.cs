namespace Dalnonix.Cms.Preview1.Content;

/// <summary>
/// What an import did: its errors, warnings and outcomes.
/// </summary>
public sealed class ImportPackageResult
{
    public static readonly ImportPackageResult Empty = new();

    public IReadOnlyList<ImportPackageMessage> Errors { get; init; } = [];

    public IReadOnlyList<ImportPackageMessage> Warnings { get; init; } = [];

    public IReadOnlyList<ImportPackageMessage> Outcomes { get; init; } = [];

    /// <summary>A result holding only the given error.</summary>
    public static ImportPackageResult FromError(string message, string section, string? key = null)
        => new() { Errors = [new ImportPackageMessage(section, message, key)] };
}

/// <summary>
/// One message of an import.
/// </summary>
/// <param name="Section">The part of the package, for example "contentTypes"; empty when unknown.</param>
/// <param name="Message">The text.</param>
/// <param name="Key">The key of the item or the name of the option the message is about.</param>
public sealed record ImportPackageMessage(string Section, string Message, string? Key = null)
{
    /// <summary>A message that belongs to no section.</summary>
    public ImportPackageMessage(string message) : this(string.Empty, message)
    {
    }
}
