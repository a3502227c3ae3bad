namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// Options of an export. It holds no option yet; EpiserverDataPackageHandler names it.
    /// </summary>
    public sealed record ExportOptions;
}
