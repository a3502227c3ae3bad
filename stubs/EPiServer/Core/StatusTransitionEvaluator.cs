// Stands in for the EPiServer host: decides, from the in-memory store, the status and version of a save.
using EPiServer.DataAccess;

namespace EPiServer.Core;

/// <summary>
/// The save command gives the next status (content without versions is always Published). A new version
/// is made for new content or a new branch, with ForceNewVersion, and over a published version unless
/// ForceCurrentVersion is given; otherwise the loaded version is written over.
/// </summary>
internal sealed class StatusTransitionEvaluator(ContentStore store) : IStatusTransitionEvaluator
{
    public StatusTransition Evaluate(IContent content, SaveAction action)
    {
        var current = store.CurrentStatus(content);
        var versionable = content is IVersionable;
        var next = !versionable ? VersionStatus.Published : (action & SaveAction.ActionMask) switch
        {
            SaveAction.SaveAsDraft => VersionStatus.CheckedOut,
            SaveAction.RequestApproval => VersionStatus.CheckedIn,
            SaveAction.Publish => VersionStatus.Published,
            SaveAction.Schedule => VersionStatus.DelayedPublish,
            SaveAction.Reject => VersionStatus.Rejected,
            _ => current ?? VersionStatus.CheckedOut,
        };
        var overPublished = current is VersionStatus.Published or VersionStatus.PreviouslyPublished;
        var createNew = current is null ||
            (versionable && ((action & SaveAction.ForceNewVersion) != 0 || ((action & SaveAction.ForceCurrentVersion) == 0 && overPublished)));
        return new StatusTransition(next, createNew);
    }
}
