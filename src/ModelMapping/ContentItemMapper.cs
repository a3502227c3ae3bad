/*
 * Converts content items between the public API model and the host CMS's IContent in both
 * directions. MapToInternal either builds a new unsaved IContent, resolving parent, type, key and
 * locale, or checks an existing version handed in through MappingContext against the item. It may
 * add a language branch before copying name, route segment, publish period and properties.
 * Property failures are gathered into one InvalidModelException that is thrown once all properties
 * have been tried. MapToPublic goes the other way, loading the content type and resolving
 * container or owner through the injected mappers. Two static switches translate version statuses
 * between the two enums.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.SpecializedProperties;
using EPiServer.Web.Routing;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using VersionStatus = EPiServer.Core.VersionStatus;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping
{
    // The public repositories share these names in an enclosing namespace, so the host's are named here.
    using IContentRepository = EPiServer.IContentRepository;
    using IContentTypeRepository = EPiServer.DataAbstraction.IContentTypeRepository;
    using ContentReference = EPiServer.Core.ContentReference;
    using Core = EPiServer.Core;

    /// <summary>
    /// Keeps no per-call state, only the six collaborators set in the constructor, and hands all
    /// type, reference and property conversion to them.
    /// </summary>
    internal sealed class ContentItemMapper
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        /// <summary>
        /// Used only by MapToPublic, to load the full content type definition from the numeric
        /// ContentTypeID.
        /// </summary>
        private readonly IContentTypeRepository _epiContentTypeRepository;
        private readonly ContentTypeMapper _contentTypeMapper;
        private readonly ContentReferenceMapper _contentReferenceMapper;
        private readonly PropertyDataMapper _propertyDataMapper;

        public ContentItemMapper(
            IContentRepository contentRepository,
            ILanguageBranchRepository languageBranchRepository,
            IContentTypeRepository contentTypeRepository,
            ContentTypeMapper contentTypeMapper,
            ContentReferenceMapper contentReferenceMapper,
            PropertyDataMapper propertyDataMapper)
        {
            // Each dependency is null-checked on its own, so the ArgumentNullException names the
            // exact parameter that was missing.
            _contentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
            _languageBranchRepository = languageBranchRepository ?? throw new ArgumentNullException(nameof(languageBranchRepository));
            _epiContentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
            _contentTypeMapper = contentTypeMapper ?? throw new ArgumentNullException(nameof(contentTypeMapper));
            _contentReferenceMapper = contentReferenceMapper ?? throw new ArgumentNullException(nameof(contentReferenceMapper));
            _propertyDataMapper = propertyDataMapper ?? throw new ArgumentNullException(nameof(propertyDataMapper));
        }

        /// <summary>
        /// Map public ContentItem to internal Episerver ContentData
        /// The locale is specified in the ContentItem.
        /// 
        /// Location is not mapped. The content needs to be saved and then IContentMover service used to move content between parents.
        /// </summary>
        public IContent MapToInternal(IContentItem publicContent, MappingContext mappingContext)
        {
            // Positional deconstruction drops SkipValidation, which is read later through
            // mappingContext.SkipValidation. A null InternalContent means a new item is being
            // created; otherwise the given version is being updated.
            var (_, internalContent, allowCreateLocale, patch) = mappingContext;
            if (internalContent is null)
            {
                // Creation needs a content type and at least one of Container or Owner. Giving
                // both is rejected later, in ResolveParentLink.
                if (string.IsNullOrWhiteSpace(publicContent.ContentType))
                {
                    throw new InvalidContentTypeException("The content type is required.");
                }
                if (string.IsNullOrEmpty(publicContent.Container) && publicContent.Owner is null)
                {
                    throw new InvalidModelException(
                        "Either 'Container' or 'Owner' need to be specified when creating content.",
                        nameof(IContentItem.Container)
                    )
                    { Model = publicContent };
                }

                // Returns unsaved content that already has its parent, type, language and
                // ContentGuid set, so only the field and property mapping below remains.
                internalContent = CreateNewInternalContent(publicContent);
            }
            else
            {
                // Validate settings
                ThrowIfInvalidContentType(publicContent.ContentType, internalContent);
                // These checks return early when Container or Owner is null, so an update may
                // leave them out. A non-null value must match the existing one, because moving
                // content is not done here.
                ThrowIfInvalidContainer(publicContent.Container, internalContent);
                ThrowIfInvalidOwner(publicContent.Owner, internalContent);

                // Validate or set new Locale branch
                if (!string.IsNullOrEmpty(publicContent.Locale) && publicContent.Locale != internalContent.Locale())
                {
                    // Reached only when a non-empty locale differs from the locale of the loaded
                    // version. Unless AllowNewLocale was set, a locale mismatch on update is an
                    // error.
                    if (!allowCreateLocale)
                    {
                        throw new InvalidResourceOperationException($"The provided locale '{publicContent.Locale}' does not match the existing content locale '{internalContent.Locale()}'. Changing the locale on an existing content version is not supported.");
                    }
                    else
                    {
                        // EnsureLanguageBranch registers the culture first if it is unknown. The
                        // new branch then replaces internalContent, so all mapping below writes
                        // into the new language version, not the one passed in.
                        if (internalContent.IsLocalizable())
                        {
                            internalContent = _contentRepository.CreateLanguageBranch<IContent>(internalContent.ContentLink, EnsureLanguageBranch(publicContent));
                        }
                        // Non-localizable content skips branch creation and keeps its old locale,
                        // so this check decides whether a differing locale can still be accepted.
                        if (!internalContent.CanReturnLocale())
                        {
                            throw new InvalidResourceOperationException($"The provided locale '{publicContent.Locale}' does not match the existing content locale '{internalContent.Locale()}'. Content type '{publicContent.ContentType}' does not support creating new locales.");
                        }
                    }
                }
            }

            // Map content item
            internalContent.Name = publicContent.DisplayName;
            // DisplayName is copied even when null. The route segment goes only to IRoutable
            // content. For other types an empty segment is ignored and a non-empty one is an
            // error.
            if (internalContent is IRoutable routable)
            {
                routable.RouteSegment = publicContent.RouteSegment;
            }
            else if (!string.IsNullOrEmpty(publicContent.RouteSegment))
            {
                throw new InvalidModelException(
                    "A route segment should not be provided when creating content of a non-routable content type.",
                    nameof(IContentItem.RouteSegment)
                )
                { Model = publicContent };
            }
            // A null Published or Expired clears the matching field. When Status is Scheduled and
            // DelayPublishUntil is set, StartPublish ends up as the delay time and the Published
            // value is discarded. DelayPublishUntil is ignored under any other status.
            if (internalContent is IVersionable versionable)
            {
                versionable.StartPublish = publicContent.Published?.UtcDateTime;
                versionable.StopPublish = publicContent.Expired?.UtcDateTime;
                // Future date is stored using StartPublish as Episerver don't support it internally (neither does core)
                if (publicContent.DelayPublishUntil.HasValue && publicContent.Status == Content.Models.VersionStatus.Scheduled)
                {
                    versionable.StartPublish = publicContent.DelayPublishUntil.Value.UtcDateTime;
                }
            }
            else
            {
                // Content without IVersionable has no publish period, so sending either timestamp
                // is rejected rather than silently dropped.
                if (publicContent.Published.HasValue)
                {
                    throw new InvalidModelException(
                        $"A published timestamp should not be provided when creating or updating content of a content type without {ContentTypeFeature.PublishPeriod} feature support.",
                        nameof(IContentItem.Published)
                    )
                    { Model = publicContent };
                }
                if (publicContent.Expired.HasValue)
                {
                    throw new InvalidModelException(
                        $"An expired timestamp should not be provided when creating or updating content of a content type without {ContentTypeFeature.PublishPeriod} feature support.",
                        nameof(IContentItem.Expired)
                    )
                    { Model = publicContent };
                }
                // Ignore DelayPublishUntil as this is the same as Published when PublishPeriod is not supported.
            }

            // Map properties
            // Validate each property and collect failures
            InvalidModelException? exception = null;
            // Each property is mapped inside its own try block, so one bad property does not stop
            // the rest from being validated. Exceptions other than InvalidModelException are not
            // caught and end the loop at once.
            foreach (var publicProperty in publicContent.Properties)
            {
                try
                {
                    // A null result means the name is not defined on the content type. The error
                    // key takes the form "properties.<key>", the same path format passed to the
                    // property mapper.
                    var internalProperty = internalContent.Property.Get(publicProperty.Key);

                    if (internalProperty is null)
                    {
                        throw new InvalidModelException(
                            $"Specified property is not defined on associated {nameof(EPiServer.DataAbstraction.ContentType)}",
                            $"properties.{publicProperty.Key}"
                        )
                        { Model = publicContent };
                    }

                    // On a non-master language branch, shared properties and blocks (which may
                    // hold shared properties) must carry the value already stored. A differing
                    // value throws and names the master language as the place to change it.
                    if (!internalContent.IsMasterLanguage())
                    {
                        // Validate non-localizable properties defined on a block
                        if (internalProperty is IPropertyBlock ||
                            !internalProperty.IsLanguageSpecific)
                        {
                            ValidateNonLanguageSpecificProperty(publicProperty.Value, internalProperty, internalContent.MasterLanguage(), publicProperty.Key, publicContent);
                        }
                    }

                    // Writes only language-specific properties, anything on the master branch, or
                    // blocks. On a translation, a shared property sent with its unchanged value
                    // passes the check above but is not written.
                    if (internalProperty.IsLanguageSpecific || internalContent.IsMasterLanguage() || internalProperty is IPropertyBlock)
                    {
                        // The property path, locale and SkipValidation flag travel in the context,
                        // so nested errors are reported under "properties.<key>" and validation
                        // can be skipped downstream.
                        _propertyDataMapper.MapToInternal(publicProperty.Value, internalProperty, new PropertyMappingContext(
                            $"properties.{publicProperty.Key}",
                            publicContent.Locale,
                            mappingContext.SkipValidation,
                            internalProperty,
                            _propertyDataMapper));
                    }
                }
                catch (InvalidModelException ex)
                {
                    // The first caught exception becomes the accumulator and keeps its own Model.
                    // Later ones merge their errors into it key by key.
                    if (exception is null)
                    {
                        exception = ex;
                    }
                    else
                    {
                        foreach (var error in ex.Errors)
                        {
                            if (exception.Errors.TryGetValue(error.Key, out var errors))
                            {
                                // Union drops duplicate messages. For example, ["a"] already
                                // stored and ["a","b"] arriving under "properties.title" gives
                                // ["a","b"].
                                exception.Errors[error.Key] = [.. errors.Union(error.Value)];
                            }
                            else
                            {
                                exception.Errors[error.Key] = error.Value;
                            }
                        }
                    }
                }
            }
            // Thrown only after every property has been tried, so the caller sees every property
            // failure in one response.
            if (exception is not null)
            {
                throw exception;
            }

            // Clear any properties not present, unless this is a patch
            if (!patch)
            {
                // A full update replaces the item, so any non-metadata property missing from the
                // request is cleared. A patch leaves such properties as they were. Clearing runs
                // only after all requested properties mapped without error.
                foreach (var property in internalContent.Property
                    .Where(c => !c.IsMetaData && !publicContent.Properties.ContainsKey(c.Name)))
                {
                    _propertyDataMapper.ClearProperty(property);
                }
            }

            return internalContent;
        }

        /// <summary>
        /// Map internal Episerver ContentData to public ContentItem
        /// </summary>
        public IContentItem MapToPublic(IContent internalContent)
        {
            // Either cast may be null. The initializer below falls back to Published status, a
            // null schedule, DateTimeOffset.MinValue and an empty modifier for content lacking
            // these interfaces.
            var changeTrackable = (internalContent as IChangeTrackable);
            var versionable = (internalContent as IVersionable);
            var container = _contentReferenceMapper.MapToPublicContainer(internalContent);
            var owner = _contentReferenceMapper.MapToPublicOwner(internalContent);
            // The result is assumed non-null, as the type ID comes from existing content.
            var contentType = _epiContentTypeRepository.Load(internalContent.ContentTypeID)!;
            // The version is the WorkID as invariant text only when positive: WorkID 42 gives
            // "42", and 0 gives "". DelayPublishUntil reuses StartPublish only for DelayedPublish
            // versions. Container is set to null when an owner exists, so owned items report only
            // their owner.
            var publicContent = new ContentItem(
                _contentTypeMapper.MapToPublic(contentType),
                ContentKey.FormatAsKey(internalContent.ContentGuid),
                internalContent.Locale())
            {
                Version = internalContent.ContentLink.WorkID > 0 ? internalContent.ContentLink.WorkID.ToString(CultureInfo.InvariantCulture) : "",
                DisplayName = internalContent.Name,
                Published = versionable?.StartPublish?.ToTimeStamp(),
                Expired = versionable?.StopPublish?.ToTimeStamp(),
                Status = MapToPublic(versionable?.Status ?? VersionStatus.Published),
                DelayPublishUntil = versionable?.Status == VersionStatus.DelayedPublish ? versionable.StartPublish.ToTimeStamp() : null,
                LastModified = changeTrackable?.Saved.ToTimeStamp() ?? DateTimeOffset.MinValue,
                LastModifiedBy = changeTrackable?.ChangedBy ?? string.Empty,
                Container = string.IsNullOrEmpty(owner) ? container : null,
                Owner = owner,
                RouteSegment = internalContent.RouteSegment()
            };

            // Map properties
            foreach (var property in internalContent.Property.Where(p => !p.IsMetaData && !p.IsNull))
            {
                // Metadata and null-valued properties are left out, so an empty property never
                // appears in the result. Each value is mapped with the item's locale.
                publicContent.Properties[property.Name] = _propertyDataMapper.MapToPublic(property, publicContent.Locale);
            }

            // The item is handed out read-only, so callers cannot change the mapped result.
            return publicContent.AsReadOnly();
        }

        /// <summary>
        /// SkipValidation is passed on to property mapping. A null InternalContent means create.
        /// AllowNewLocale permits adding a language branch on update. Patch keeps properties that
        /// the request leaves out.
        /// </summary>
        public record struct MappingContext(bool SkipValidation, IContent? InternalContent = null, bool AllowNewLocale = false, bool Patch = false);

        /// <summary>
        /// MapToPublic(MapToInternal(x)) gives back x for each of the seven named public statuses,
        /// for example Scheduled to DelayedPublish and back to Scheduled.
        /// </summary>
        public static VersionStatus MapToInternal(Content.Models.VersionStatus publicStatus)
        {
            // The mapping uses the lower-cased enum name, so the match does not depend on name
            // casing. Any other status maps to the value -1.
            return publicStatus.ToString().ToLowerInvariant() switch
            {
                "draft" => VersionStatus.CheckedOut,
                "ready" => VersionStatus.CheckedIn,
                "published" => VersionStatus.Published,
                "scheduled" => VersionStatus.DelayedPublish,
                "rejected" => VersionStatus.Rejected,
                "inreview" => VersionStatus.AwaitingApproval,
                "previouslypublished" => VersionStatus.PreviouslyPublished,
                _ => (VersionStatus)(-1) // Return unavailable status
            };
        }

        /// <summary>
        /// Inverse of the switch above. The fallback default is the public enum's zero value,
        /// whichever member that is.
        /// </summary>
        public static Content.Models.VersionStatus MapToPublic(VersionStatus internalStatus)
        {
            return internalStatus switch
            {
                VersionStatus.CheckedOut => Content.Models.VersionStatus.Draft,
                VersionStatus.CheckedIn => Content.Models.VersionStatus.Ready,
                VersionStatus.Published => Content.Models.VersionStatus.Published,
                VersionStatus.DelayedPublish => Content.Models.VersionStatus.Scheduled,
                VersionStatus.AwaitingApproval => Content.Models.VersionStatus.InReview,
                VersionStatus.Rejected => Content.Models.VersionStatus.Rejected,
                VersionStatus.PreviouslyPublished => Content.Models.VersionStatus.PreviouslyPublished,
                _ => default // Return default enum as this status only exists for compatibility with internal clients and this should not be encountered hence no exception
            };
        }

        /// <summary>
        /// An empty type name skips the check, so an update may omit the type. Otherwise the mapped
        /// ID must equal the content's ContentTypeID.
        /// </summary>
        private void ThrowIfInvalidContentType(string contentType, IContent internalContent)
        {
            if (string.IsNullOrEmpty(contentType)) return;

            if (_contentTypeMapper.MapToInternal(contentType) != internalContent.ContentTypeID)
            {
                throw new InvalidResourceOperationException($"The provided content type '{contentType}' does not match the existing content type '{_contentTypeMapper.MapToPublic(internalContent.ContentTypeID)}'. Changing the content type on an existing content item is not supported.");
            }
        }

        /// <summary>
        /// Only null skips the check. An empty string goes through MapToInternalContainer and fails
        /// if it resolves to no reference. Passing true to Equals compares the references without
        /// their version part.
        /// </summary>
        private void ThrowIfInvalidContainer(string? container, IContent internalContent)
        {
            if (container is null) return;

            var internalParentLink = _contentReferenceMapper.MapToInternalContainer(container);
            if (ContentReference.IsNullOrEmpty(internalParentLink) || !internalParentLink.Equals(internalContent.ParentLink, true))
            {
                throw new InvalidResourceOperationException($"The provided container '{container}' does not match the existing container '{_contentReferenceMapper.MapToPublicContainer(internalContent)}'. The container cannot be updated on individual versions.");
            }
        }

        /// <summary>
        /// When the existing content has no owner, the lookup yields null and any supplied owner is
        /// accepted. Otherwise keys are compared ordinally, ignoring case.
        /// </summary>
        private void ThrowIfInvalidOwner(string? owner, IContent internalContent)
        {
            if (owner is null) return;

            var internalOwnerKey = _contentReferenceMapper.MapToPublicOwner(internalContent);
            if (internalOwnerKey is not null && !string.Equals(owner, internalOwnerKey, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidResourceOperationException($"The provided owner '{owner}' does not match the existing owner '{internalOwnerKey}'. The owner cannot be updated on individual versions.");
            }
        }

        /// <summary>
        /// An item whose container key equals its own key would become its own parent, so it is
        /// rejected before any lookup.
        /// </summary>
        private IContent CreateNewInternalContent(IContentItem publicContent)
        {
            if (ContentKey.Equals(publicContent.Key, publicContent.Container))
            {
                throw new InvalidModelException(
                    $"The provided container '{publicContent.Container}' matches the content key. The container cannot be set to itself.",
                    nameof(IContentItem.Container)
                )
                { Model = publicContent };
            }

            var internalContainer = ResolveParentLink(publicContent);

            var internalContentType = _contentTypeMapper.MapToInternal(publicContent.ContentType);

            // Builds an unsaved default instance under the resolved parent. The culture is null
            // when no locale was given.
            var internalContent = _contentRepository.GetDefault<IContent>(internalContainer, internalContentType, EnsureLanguageBranch(publicContent));

            Guid internalKey;
            // A blank key gets a fresh GUID. Any other key must parse as a GUID, or creation
            // fails.
            if (string.IsNullOrWhiteSpace(publicContent.Key))
            {
                internalKey = Guid.NewGuid();
            }
            else if (!ContentKey.TryParseToGuid(publicContent.Key, out internalKey))
            {
                throw new InvalidModelException(
                    "The current version only supports content key formatted as a GUID (UUID).",
                    nameof(IContentItem.Key)
                )
                { Model = publicContent };
            }

            // These locale checks come after GetDefault because localizability is read from the
            // created instance. A localizable type needs a locale, and a type that cannot return
            // one must not get one.
            if (internalContent.IsLocalizable() && string.IsNullOrEmpty(publicContent.Locale))
            {
                throw new InvalidModelException(
                    "A locale must be provided when creating content of a localized content type.",
                    nameof(IContentItem.Locale)
                )
                { Model = publicContent };
            }
            if (!internalContent.CanReturnLocale() && !string.IsNullOrEmpty(publicContent.Locale))
            {
                throw new InvalidModelException(
                    "A locale should not be provided when creating content of a non-localized content type.",
                    nameof(IContentItem.Locale)
                )
                { Model = publicContent };
            }

            // The key is set last, overwriting the GUID that GetDefault assigned.
            internalContent.ContentGuid = internalKey;

            return internalContent;
        }

        /// <summary>
        /// Returns pages container reference , erroring if Owner and Container properties are both specified (not supported at root level by Dalnonix)
        /// </summary>
        private ContentReference ResolveParentLink(IContentItem publicContent)
        {
            // Owner and Container are exclusive. When Owner is empty, Container is used, which
            // MapToInternal has already required to be non-empty.
            if (!string.IsNullOrEmpty(publicContent.Container)
                && !string.IsNullOrEmpty(publicContent.Owner))
            {
                throw new InvalidModelException(
                    $"{nameof(IContentItem.Container)} can't be combined with an {nameof(IContentItem.Owner)}.",
                    nameof(IContentItem.Container)
                )
                { Model = publicContent };
            }

            if (!string.IsNullOrEmpty(publicContent.Owner))
            {
                // The second argument is passed as true. An empty result means the owner has no
                // asset location to hold the new content.
                var ownerContentRef = _contentReferenceMapper.MapToInternalOwner(publicContent.Owner, true);
                if (ContentReference.IsNullOrEmpty(ownerContentRef))
                {
                    throw new InvalidModelException(
                        $"Content item with key '{publicContent.Owner}' doesn't support assets.",
                        nameof(IContentItem.Owner)
                    )
                    { Model = publicContent };
                }
                return ownerContentRef!;
            }
            else
            {
                var containerContentRef = _contentReferenceMapper.MapToInternalContainer(publicContent.Container);
                if (ContentReference.IsNullOrEmpty(containerContentRef))
                {
                    throw new InvalidModelException(
                        $"Unable to find a content item with the key '{publicContent.Container}'.",
                        nameof(IContentItem.Container)
                    )
                    { Model = publicContent };
                }
                return containerContentRef!;
            }
        }

        private CultureInfo? EnsureLanguageBranch(IContentItem publicContent)
        {
            // A blank locale returns null, which GetDefault and CreateLanguageBranch receive as
            // the culture.
            if (string.IsNullOrWhiteSpace(publicContent.Locale)) return null;

            if (!CultureInfoHelper.TryGetCulture(publicContent.Locale, out var language))
            {
                throw new InvalidModelException(
                    $"The provided content locale '{publicContent.Locale}' is invalid. Locale must be a valid IETF BCP-47 language tag."
                )
                {
                    Model = publicContent
                };
            }

            // The branch is saved at once, before any later validation, so it stays registered
            // even if mapping throws afterwards.
            var existingLanguage = _languageBranchRepository.Load(language);

            if (existingLanguage is null)
            {
                _languageBranchRepository.Save(new LanguageBranch(language)
                {
                    Enabled = false, // Needs to be disabled in order to not have failing routing etc (since these require the language to have content)
                    SortIndex = 100_000 // Place it last, default resolvable language is the one with lowest SortOrder, which would be the default content language.
                });
            }

            return language;
        }
        /// <summary>
        /// Validates and throws exception if non localizable property change is attempted on a different language branch
        /// </summary>
        private void ValidateNonLanguageSpecificProperty(object? publicValue, Core.PropertyData internalProperty, string masterLanguage, string propertyKey, IContentItem publicContent)
        {
            // Blocks recurse into child properties that are shared or are nested blocks. Keys are
            // built as dotted paths, such as "hero.title". Children unknown to the internal block
            // are skipped, and so is a block whose public value is not IContentData.
            if (internalProperty is IPropertyBlock blockProvider)
            {
                if (publicValue is Content.Models.IContentData desiredBlock)
                {
                    foreach (var publicBlockProperty in desiredBlock.Properties)
                    {
                        var internalBlockProperty = blockProvider.Property[publicBlockProperty.Key];
                        if (internalBlockProperty is not null && (!internalBlockProperty.IsLanguageSpecific || internalBlockProperty is IPropertyBlock))
                        {
                            ValidateNonLanguageSpecificProperty(publicBlockProperty.Value, internalBlockProperty, masterLanguage, $"{propertyKey}.{internalBlockProperty.Name}", publicContent);
                        }
                    }
                }
            }
            else if (!PropertyComparer.IsEqual(publicValue, _propertyDataMapper.MapToPublic(internalProperty, publicContent.Locale)))
            {
                // A leaf value is compared against the stored value after that value is mapped to
                // public form. Any difference means a shared property is being changed from a
                // translation.
                throw new InvalidModelException(
                    $"Non localizable property must be changed through locale '{masterLanguage}'.",
                    $"properties.{propertyKey}"
                )
                { Model = publicContent };
            }
        }
    }
}
