// Stands in for the EPiServer host: the content store. Content items, their language branches and versions
// live in dictionaries in memory; loads hand out read-only copies and saves store copies.
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.DataAccess;
using EPiServer.Framework.Localization;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Validation;

namespace EPiServer;

/// <summary>
/// Content by ID. Each item has versions (WorkIDs, numbered across the store) per language branch; a
/// localizable item's first branch is its master, other content has one branch named "". A link without
/// WorkID loads the published version of a branch, or the newest one when none is published or the link
/// asks for the latest. Properties that are not language specific are read from the master branch.
/// </summary>
internal sealed partial class ContentStore : IContentRepository
{
    private readonly Dictionary<int, Item> _items = [];
    private readonly ContentTypeRepository _contentTypes;
    private readonly IContentTypeBaseResolver _baseResolver;
    private readonly BlockPropertyFactory _blocks;
    private readonly ContentAccessEvaluator _access;
    private readonly PrincipalAccessor _principal;
    private int _lastID, _lastWorkID;

    public ContentStore(ContentTypeRepository contentTypes, IContentTypeBaseResolver baseResolver, BlockPropertyFactory blocks,
        ContentAccessEvaluator access, PrincipalAccessor principal)
    {
        _contentTypes = contentTypes;
        _baseResolver = baseResolver;
        _blocks = blocks;
        _access = access;
        _principal = principal;
        Transitions = new StatusTransitionEvaluator(this);
        contentTypes.HasContent = id => _items.Values.Any(i => i.TypeID == id);
    }

    internal StatusTransitionEvaluator Transitions { get; }
    internal ContextValidationService Validation { get; } = new();

    public bool TryGet<T>(ContentReference contentLink, LoaderOptions options, out T content) where T : IContentData
    {
        content = default!;
        if (contentLink is null || !_items.TryGetValue(contentLink.ID, out var item)) return false;
        var version = Pick(item, contentLink, options?.FirstOrDefault());
        if (version is null || Materialize(item, version, contentLink.WorkID > 0 || contentLink.LoadLatestVersion) is not T found) return false;
        content = found;
        return true;
    }

    public bool TryGet<T>(Guid contentGuid, CultureInfo language, out T content) where T : IContentData =>
        TryGet(LinkOf(contentGuid), new LoaderOptions { LanguageLoaderOption.Specific(language) }, out content);

    public T Get<T>(Guid contentGuid, LanguageSelector selector) where T : IContentData =>
        TryGet<T>(LinkOf(contentGuid), new LoaderOptions { selector.Option }, out var content)
            ? content : throw new KeyNotFoundException($"No content with the GUID '{contentGuid}' was found.");

    public T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData =>
        TryGet<T>(contentLink, new LoaderOptions { LanguageLoaderOption.Specific(language) }, out var content)
            ? content : throw new KeyNotFoundException($"No content with the link '{contentLink}' was found.");

    /// <summary>The children in the order they were created.</summary>
    public IEnumerable<T> GetChildren<T>(ContentReference contentLink, LoaderOptions options) where T : IContentData =>
        Children(contentLink.ID)
            .Select(i => TryGet<T>(new ContentReference(i.ID), options, out var child) ? child : default)
            .OfType<T>()
            .ToList();

    /// <summary>A page of the children in a language, falling back to the master language.</summary>
    public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language, int startIndex, int maxRows) where T : IContentData =>
        GetChildren<T>(contentLink, new LoaderOptions { LanguageLoaderOption.FallbackWithMaster(language) }).Skip(startIndex).Take(maxRows).ToList();

    public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LoaderOptions options) =>
        contentLinks.Select(l => TryGet<IContent>(l, options, out var content) ? content : null).OfType<IContent>().ToList();

    /// <summary>
    /// New, unsaved content of a type: an instance of the type's model class, or else of the class of its
    /// base, with one property for each property definition.
    /// </summary>
    public T GetDefault<T>(ContentReference parentLink, int contentTypeID, CultureInfo? language) where T : IContentData
    {
        var type = _contentTypes.Load(contentTypeID) ?? throw new ArgumentException($"No content type with the ID {contentTypeID} exists.", nameof(contentTypeID));
        var clrType = type.ModelType ?? _baseResolver.Resolve(type.Base)
            ?? throw new NotSupportedException($"The base '{type.Base}' of content type '{type.Name}' has no content class.");
        var content = (ContentBase)Activator.CreateInstance(clrType)!;
        content.Property = _blocks.CreateProperties(type);
        content.ContentTypeID = type.ID;
        content.ParentLink = parentLink.ToReferenceWithoutVersion();
        content.Language = content.MasterLanguage = language ?? CultureInfo.InvariantCulture;
        return (T)(object)content;
    }

    /// <summary>A new, unsaved branch in a language: the master's values with the language-specific ones cleared.</summary>
    public T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo? language) where T : IContentData
    {
        ArgumentNullException.ThrowIfNull(language);
        var item = ItemOf(contentLink);
        if (item.Master.Length == 0) throw new NotSupportedException($"Content {item.ID} has no language branches.");
        var content = (ContentBase)Materialize(item, Primary(item, item.Master, false)!, false).CreateWritableClone();
        content.VersionID = 0;
        content.Language = language;
        content.Status = VersionStatus.NotCreated;
        content.IsPendingPublish = true;
        foreach (var property in content.Property.Where(p => p.IsLanguageSpecific)) property.Clear();
        return (T)(object)content;
    }

    /// <summary>
    /// Saves a version as the status transition evaluator decides: a new version, or over the version
    /// the content was loaded from. Publishing makes the branch's earlier published version
    /// PreviouslyPublished. Without SkipValidation, a validation error is a ValidationException.
    /// </summary>
    public ContentReference Save(IContent content, SaveAction action)
    {
        if (content is not ContentBase source) throw new ArgumentException("The content was not made by this host.", nameof(content));
        var transition = Transitions.Evaluate(source, action);
        if ((action & SaveAction.SkipValidation) == 0)
        {
            var errors = Validation.Validate(source, new ContentSaveValidationContext(action, transition.CreateNewVersion)).ToList();
            if (errors.Count > 0) throw new ValidationException($"The content '{source.Name}' is not valid. {string.Join(" ", errors.Select(e => e.ErrorMessage))}");
        }
        if (source.Property.OfType<PropertyContentAreaItem>().Any(p => p.Item?.AllowedRoles?.Any() == true))
            throw new NotSupportedException("Personalization is not supported for property of type ContentAreaItem; use a content area.");

        var now = DateTime.UtcNow;
        var item = _items.GetValueOrDefault(source.ContentLink.ID) ?? Create(source, now);
        if (item.Parent != source.ParentLink.ID) MoveItem(item, source.ParentLink.ID);
        item.Access = source.Security.IsInherited ? new() : source.Security.Copy();

        var language = item.Master.Length == 0 ? "" : source.Language.Name;
        var data = (ContentBase)source.CreateWritableClone();
        data.Status = transition.NextStatus;
        data.Saved = now;
        data.ChangedBy = _principal.UserName;
        if (data.Status == VersionStatus.Published && data is IVersionable && data.StartPublish is null) data.StartPublish = now;

        var version = transition.CreateNewVersion ? null : Target(item, source, language);
        if (version is null) item.Versions.Add(version = new Version(++_lastWorkID, language, now) { Data = data });
        else version.Data = data;
        if (data.Status == VersionStatus.Published)
        {
            foreach (var other in item.Versions.Where(v => v != version && Same(v.Language, language) && v.Data.Status == VersionStatus.Published))
            {
                other.Data.Status = VersionStatus.PreviouslyPublished;
            }
        }
        return new ContentReference(item.ID, version.WorkID);
    }

    /// <summary>The status of the version a save of the content would write over; null for a new item or branch.</summary>
    internal VersionStatus? CurrentStatus(IContent content)
    {
        if (!_items.TryGetValue(content.ContentLink.ID, out var item)) return null;
        var language = item.Master.Length == 0 ? "" : (content as ILocale)?.Language.Name ?? item.Master;
        return content is ContentBase source ? Target(item, source, language)?.Data.Status : null;
    }

    private Item Create(ContentBase source, DateTime now)
    {
        if (!_items.ContainsKey(source.ParentLink.ID)) throw new ArgumentException($"The parent '{source.ParentLink}' does not exist.", "content");
        var guid = source.ContentGuid == Guid.Empty ? Guid.NewGuid() : source.ContentGuid;
        if (ItemOf(guid) is not null) throw new ArgumentException($"Content with the GUID '{guid}' already exists.", "content");
        var item = new Item
        {
            ID = ++_lastID,
            Guid = guid,
            TypeID = source.ContentTypeID,
            Parent = source.ParentLink.ID,
            Master = source is ILocalizable ? source.Language.Name : "",
            Owner = source.ContentOwnerID,
            Created = now,
            CreatedBy = _principal.UserName,
        };
        _items[item.ID] = item;
        return item;
    }

    /// <summary>
    /// A read-only copy of a version, with the item's place, stamps, languages and access. Its link names
    /// the version only when a version was asked for.
    /// </summary>
    private ContentBase Materialize(Item item, Version version, bool linkVersion)
    {
        var content = (ContentBase)version.Data.CreateWritableClone();
        content.ContentLink = new ContentReference(item.ID, linkVersion ? version.WorkID : 0);
        content.VersionID = version.WorkID;
        content.ParentLink = new ContentReference(item.Parent);
        content.ContentGuid = item.Guid;
        content.ContentTypeID = item.TypeID;
        content.ContentOwnerID = item.Owner;
        content.IsDeleted = item.IsDeleted;
        content.Deleted = item.Deleted;
        content.DeletedBy = item.DeletedBy;
        content.Created = item.Created;
        content.CreatedBy = item.CreatedBy;
        content.Security = AccessOf(item);
        content.IsPendingPublish = !item.Versions.Any(v => Same(v.Language, version.Language) && v.Data.Status is VersionStatus.Published or VersionStatus.PreviouslyPublished);
        if (item.Master.Length > 0)
        {
            content.Language = CultureInfo.GetCultureInfo(version.Language);
            content.MasterLanguage = CultureInfo.GetCultureInfo(item.Master);
            content.ExistingLanguages = item.Versions.Select(v => v.Language).Distinct(StringComparer.OrdinalIgnoreCase).Select(CultureInfo.GetCultureInfo).ToArray();
            if (!Same(version.Language, item.Master) && Primary(item, item.Master, false) is { } master) Overlay(content.Property, master.Data.Property);
        }
        content.MakeReadOnly();
        return content;
    }

    private static void Overlay(PropertyDataCollection target, PropertyDataCollection master)
    {
        foreach (var property in target.ToList())
        {
            if (master[property.Name] is not { } shared) continue;
            if (property is PropertyBlock block && shared is PropertyBlock sharedBlock) Overlay(block.Property, sharedBlock.Property);
            else if (!property.IsLanguageSpecific) target.Replace(shared.Copy());
        }
    }

    /// <summary>The item's own entries, or those of its nearest ancestor that has its own, marked inherited.</summary>
    private AccessControlList AccessOf(Item item)
    {
        for (var current = item; current is not null; current = _items.GetValueOrDefault(current.Parent))
        {
            if (current.Access.IsInherited) continue;
            var access = current.Access.Copy();
            access.IsInherited = current != item;
            return access;
        }
        return new AccessControlList();
    }

    /// <summary>The version a link asks for in the branch the loader option picks.</summary>
    private static Version? Pick(Item item, ContentReference link, LanguageLoaderOption? option)
    {
        if (link.WorkID > 0) return item.Versions.Find(v => v.WorkID == link.WorkID);
        var language = option?.Language?.Name;
        if (item.Master.Length > 0 && option is { Master: false } && !string.IsNullOrEmpty(language))
        {
            language = item.Versions.Find(v => Same(v.Language, language))?.Language ?? (option.Fallback ? item.Master : null);
            return language is null ? null : Primary(item, language, link.LoadLatestVersion);
        }
        return Primary(item, item.Master, link.LoadLatestVersion);
    }

    private static Version? Primary(Item item, string language, bool latest)
    {
        var versions = item.Versions.Where(v => Same(v.Language, language)).ToList();
        var newest = versions.MaxBy(v => v.WorkID);
        return latest ? newest : versions.Find(v => v.Data.Status == VersionStatus.Published) ?? newest;
    }

    /// <summary>The version the content was loaded from, in the branch of the language; else the branch's newest.</summary>
    private static Version? Target(Item item, ContentBase content, string language)
    {
        var workID = content.ContentLink.WorkID > 0 ? content.ContentLink.WorkID : content.VersionID;
        return workID > 0 ? item.Versions.Find(v => v.WorkID == workID && Same(v.Language, language)) : Primary(item, language, true);
    }

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private ContentReference LinkOf(Guid guid) => ItemOf(guid) is { } item ? new ContentReference(item.ID) : ContentReference.EmptyReference;

    internal Item? ItemOf(int id) => _items.GetValueOrDefault(id);

    internal Item? ItemOf(Guid guid) => _items.Values.FirstOrDefault(i => i.Guid == guid);

    private Item ItemOf(ContentReference link) =>
        _items.GetValueOrDefault(link?.ID ?? 0) ?? throw new KeyNotFoundException($"No content with the link '{link}' was found.");

    /// <summary>The content of an item in its master branch, as a plain link loads it.</summary>
    internal ContentBase? Load(Item item) => Primary(item, item.Master, false) is { } version ? Materialize(item, version, false) : null;

    /// <summary>One content item: its place in the tree, its stamps, its access and its versions.</summary>
    internal sealed class Item
    {
        public int ID { get; init; }
        public Guid Guid { get; init; }
        public int TypeID { get; init; }
        public int Parent { get; set; }
        public string Master { get; init; } = "";
        public Guid Owner { get; init; }
        public DateTime Created { get; init; }
        public string CreatedBy { get; init; } = "";
        public bool IsDeleted { get; set; }
        public DateTime? Deleted { get; set; }
        public string? DeletedBy { get; set; }
        public AccessControlList Access { get; set; } = new();
        public List<Version> Versions { get; } = [];
    }

    /// <summary>One version: its WorkID, branch, creation time and data.</summary>
    internal sealed class Version(int workID, string language, DateTime created)
    {
        public int WorkID { get; } = workID;
        public string Language { get; } = language;
        public DateTime Created { get; } = created;
        public ContentBase Data { get; set; } = null!;
    }
}
