namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The status of a content version. The default value (0) is no member and means "not given".
    /// </summary>
    public enum VersionStatus
    {
        Draft = 1,
        Ready,
        Published,
        Scheduled,
        Rejected,
        InReview,
        /// <summary>Assigned when a later version is published; it cannot be set.</summary>
        PreviouslyPublished,
    }
}
