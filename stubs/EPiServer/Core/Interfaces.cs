// Stands in for the EPiServer host: the interfaces content instances implement; data lives in memory.
using System.Globalization;
using EPiServer.Security;

namespace EPiServer.Core;

/// <summary>Anything that holds properties.</summary>
public interface IContentData
{
    PropertyDataCollection Property { get; }
}

/// <summary>A content item of the content tree.</summary>
public interface IContent : IContentData
{
    string Name { get; set; }
    ContentReference ContentLink { get; }
    ContentReference ParentLink { get; set; }
    Guid ContentGuid { get; set; }
    int ContentTypeID { get; }
    bool IsDeleted { get; }
}

/// <summary>Content that has a language.</summary>
public interface ILocale
{
    CultureInfo Language { get; }
}

/// <summary>Content with language branches.</summary>
public interface ILocalizable : ILocale
{
    CultureInfo MasterLanguage { get; }
    IEnumerable<CultureInfo> ExistingLanguages { get; }
}

/// <summary>Content with versions and a status.</summary>
public interface IVersionable
{
    VersionStatus Status { get; }
    DateTime? StartPublish { get; set; }
    DateTime? StopPublish { get; set; }
    bool IsPendingPublish { get; }
}

/// <summary>Content that records who created, saved and deleted it, and when.</summary>
public interface IChangeTrackable
{
    DateTime Created { get; }
    string CreatedBy { get; }
    DateTime Saved { get; }
    string ChangedBy { get; }
    DateTime? Deleted { get; }
    string? DeletedBy { get; }
}

/// <summary>Content that is a media file.</summary>
public interface IContentMedia;

/// <summary>Content owned by another content item (an asset folder).</summary>
public interface IContentAsset
{
    Guid ContentOwnerID { get; }
}

/// <summary>Content with access entries.</summary>
public interface IContentSecurable
{
    AccessControlList GetContentSecurityDescriptor();
}

/// <summary>A property that holds a block.</summary>
public interface IPropertyBlock
{
    BlockData? Block { get; }
    int ContentTypeID { get; }
    PropertyDataCollection Property { get; }
}

/// <summary>Decides the status and version of a save.</summary>
public interface IStatusTransitionEvaluator
{
    StatusTransition Evaluate(IContent content, EPiServer.DataAccess.SaveAction action);
}

/// <summary>The outcome of a status evaluation.</summary>
public sealed record StatusTransition(VersionStatus NextStatus, bool CreateNewVersion);

public enum VersionStatus
{
    NotCreated,
    Rejected,
    CheckedOut,
    CheckedIn,
    AwaitingApproval,
    DelayedPublish,
    PreviouslyPublished,
    Published,
}

public enum PropertyDataType
{
    Boolean,
    Number,
    FloatNumber,
    PageType,
    PageReference,
    Date,
    String,
    LongString,
    Category,
    LinkCollection,
    ContentReference,
    Block,
    Json,
}

/// <summary>Raised when a property holds a value it cannot store.</summary>
public class InvalidPropertyValueException(string message) : Exception(message);
