/*
 * Translates between the host's content items and the public metadata model. MapToPublic turns an
 * item into read-only metadata. System items get only key, type, container, child flag and
 * permissions, while other items also get timestamps, owner and one locale entry per loadable
 * language. MapToInternal checks that the content type is unchanged and the container is valid,
 * then sets the item's parent link from either the owner's asset folder or the container.
 * Permissions come from the item's security descriptor, and ancestors are walked to find where
 * inherited rules are set.
 */
using System;
using System.Globalization;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using ContentReference = EPiServer.Core.ContentReference;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping
{
    // The public repository shares this name in an enclosing namespace, so the host's is named here.
    using IContentRepository = EPiServer.IContentRepository;

    internal sealed class ContentMetadataMapper
    {
        /// <summary>
        /// These are the flags tested against each access entry, and their order sets the order of
        /// the mapped permissions; for example, an entry of Read|Edit yields [Read, Edit].
        /// </summary>
        private static readonly AccessLevel[] AccessLevels =
        {
            AccessLevel.Read, AccessLevel.Create, AccessLevel.Edit, AccessLevel.Delete, AccessLevel.Publish,
            AccessLevel.Administer
        };

        private readonly IContentRepository _epiRepository;
        private readonly ContentTypeMapper _contentTypeMapper;
        private readonly ContentReferenceMapper _contentReferenceMapper;

        public ContentMetadataMapper(IContentRepository epiRepository, ContentTypeMapper contentTypeMapper, ContentReferenceMapper contentReferenceMapper)
        {
            _epiRepository = epiRepository ?? throw new ArgumentNullException(nameof(epiRepository));
            _contentTypeMapper = contentTypeMapper ?? throw new ArgumentNullException(nameof(contentTypeMapper));
            _contentReferenceMapper = contentReferenceMapper ??
                                      throw new ArgumentNullException(nameof(contentReferenceMapper));
        }

        /// <summary>
        /// Steps run in order and stop at the first failure: content-type check, self-container
        /// check, then parent resolution. The passed item is changed in place and returned, and
        /// ParentLink is the only value taken from the public model.
        /// </summary>
        public IContent MapToInternal(IContentMetadata publicContent, IContent internalContent)
        {
            ThrowIfInvalidContentType(publicContent.ContentType, internalContent);

            if (ContentKey.Equals(publicContent.Container, publicContent.Key))
            {
                //Check container as key because we can look up the id based on key, which means that
                //content not yet saved could be mistaken as information about itself
                throw new InvalidModelException(
                    $"The provided container '{publicContent.Container}' matches the content key. The container cannot be set to itself.",
                    nameof(publicContent.Container)) { Model = publicContent };
            }

            internalContent.ParentLink = ResolveParentLink(publicContent);
            return internalContent;
        }

        public IContentMetadata MapToPublic(IContent internalContent)
        {
            var type = _contentTypeMapper.MapToPublic(internalContent.ContentTypeID);
            // Items whose GUID is in the system set take an early, reduced path with no
            // timestamps, owner or locales. Their HasItems is true only when the key is also in
            // the restricted set and the item has children.
            if (SystemContent.AllGuids.Contains(internalContent.ContentGuid))
            {
                var key = ContentKey.FormatAsKey(internalContent.ContentGuid);
                return new ContentMetadata(key, type)
                {
                    Container = _contentReferenceMapper.MapToPublicContainer(internalContent),
                    HasItems = SystemContent.Restricted.Contains(key) && _epiRepository.HasChildren(internalContent.ContentLink),
                    Permissions = MapPermissions(internalContent)
                }.AsReadOnly();
            }

            // MapToPublicOwner returns null when no asset owner is found or when any lookup
            // throws, and in those cases the container is kept.
            var container = _contentReferenceMapper.MapToPublicContainer(internalContent);
            var owner = _contentReferenceMapper.MapToPublicOwner(internalContent);
            // This is null when the item doesn't track changes; Created then becomes
            // DateTimeOffset.MinValue, CreatedBy an empty string, and both deletion fields null.
            var timestamps = internalContent as IChangeTrackable;
            var metadata = new ContentMetadata(ContentKey.FormatAsKey(internalContent.ContentGuid), type)
            {
                Created = timestamps?.Created.ToTimeStamp() ?? DateTimeOffset.MinValue,
                CreatedBy = timestamps?.CreatedBy ?? string.Empty,

                //If owner is set we null the container as the container is just the (assets)folder in the content tree
                Container = string.IsNullOrEmpty(owner) ? container : null,
                Owner = owner,
                Deleted = internalContent.IsDeleted ? timestamps?.Deleted?.ToTimeStamp() : default(DateTimeOffset?),
                DeletedBy = internalContent.IsDeleted ? timestamps?.DeletedBy : null,
                HasItems = _epiRepository.HasChildren(internalContent.ContentLink),
                Permissions = MapPermissions(internalContent)
            };

            //Add each culture
            if (internalContent is ILocalizable localizable)
            {
                // Each language is loaded again in that locale so that its own name and publish
                // state are used. A language that fails to load is skipped rather than failing the
                // whole mapping.
                foreach (var locale in localizable.ExistingLanguages)
                {
                    if (_epiRepository.TryGet<IContent>(internalContent.ContentGuid, locale, out var localeContent) is false)
                    {
                        continue;
                    }

                    metadata.Locales.Add(locale.Name, new ContentLocaleInfo(localeContent.Name)
                    {
                        Status = localeContent.IsPendingPublish() ? LocaleStatus.Draft : LocaleStatus.Published
                    });
                }
            }
            else //if the content isn't localized create a default culture
            {
                metadata.Locales.Add(internalContent.Locale(), new ContentLocaleInfo(internalContent.Name)
                {
                    Status = internalContent.IsPendingPublish() ? LocaleStatus.Draft : LocaleStatus.Published
                });
            }

            return metadata.AsReadOnly();
        }

        /// <summary>
        /// Container and Owner are mutually exclusive. An owner resolves to its asset folder, which
        /// is created if missing. If neither is set, the empty container maps to an empty reference
        /// and the call throws "Unable to find", so every item must name one of the two.
        /// </summary>
        private ContentReference ResolveParentLink(IContentMetadata publicContent)
        {
            if (!string.IsNullOrEmpty(publicContent.Container) && !string.IsNullOrEmpty(publicContent.Owner))
            {
                throw new InvalidModelException("Container can't be combined with an Owner.", nameof(publicContent.Container))
                { Model = publicContent };
            }

            if (!string.IsNullOrEmpty(publicContent.Owner))
            {
                var ownerId = _contentReferenceMapper.MapToInternalOwner(publicContent.Owner, true);
                if (ContentReference.IsNullOrEmpty(ownerId))
                {
                    throw new InvalidModelException($"Content item with key '{publicContent.Owner}' doesn't support assets.", nameof(publicContent.Owner))
                    { Model = publicContent };
                }

                return ownerId;
            }

            var containerId = _contentReferenceMapper.MapToInternalContainer(publicContent.Container);
            if (ContentReference.IsNullOrEmpty(containerId))
            {
                throw new InvalidModelException($"Unable to find a content item with the key '{publicContent.Container}'.", nameof(publicContent.Container))
                { Model = publicContent };
            }

            return containerId;
        }

        /// <summary>
        /// A non-securable item gets an empty collection with no inherited source. Otherwise each
        /// descriptor entry with a real access level is split into the individual AccessLevels
        /// flags and added under its mapped identity.
        /// </summary>
        private PermissionCollection MapPermissions(IContent internalContent)
        {
            if (internalContent is not IContentSecurable securable)
            {
                return new PermissionCollection(null);
            }

            var descriptor = securable.GetContentSecurityDescriptor();

            // The inherited-from key is looked up only when this item's rules are inherited;
            // otherwise it stays null.
            var result = new PermissionCollection(descriptor.IsInherited ? GetInheritedFromContentKey(internalContent) : null);
            foreach (var entry in descriptor.Entries)
            {
                if (entry.Access == AccessLevel.NoAccess || entry.Access == AccessLevel.Undefined)
                {
                    continue; //If no access or undefined, skip
                }

                result.Add(AccessControlEntryMapper.ToPermissionIdentity(entry), AccessLevels
                    .Where(flag => entry.Access.HasFlag(flag))
                    .Select(accessLevel => accessLevel switch
                    {
                        AccessLevel.Read => ContentPermission.Read,
                        AccessLevel.Create => ContentPermission.Create,
                        AccessLevel.Edit => ContentPermission.Edit,
                        AccessLevel.Delete => ContentPermission.Delete,
                        AccessLevel.Publish => ContentPermission.Publish,
                        AccessLevel.Administer => ContentPermission.Administer,
                        _ => (ResourcePermission)accessLevel.ToString() //Anything else will be returned like "{Bit}" (no access level maps to actions in our API)
                    })
                    .ToArray());
            }

            return result;
        }

        private void ThrowIfInvalidContentType(string contentType, IContent internalContent)
        {
            // A null or empty content type skips the check, so leaving it out never fails.
            if (string.IsNullOrEmpty(contentType))
            {
                return;
            }

            // The public name is mapped to an internal ID and compared with the item's current
            // one. Any difference throws, so the type can't be changed through this mapper.
            if (_contentTypeMapper.MapToInternal(contentType) != internalContent.ContentTypeID)
            {
                throw new InvalidResourceOperationException($"The provided content type '{contentType}' does not match the existing content type '{_contentTypeMapper.MapToPublic(internalContent.ContentTypeID)}'. Changing the content type on an existing content item is not supported.");
            }
        }

        /// <summary>
        /// Walks up the parent chain, loading each ancestor in the invariant culture, and returns
        /// the key of the first securable ancestor with non-inherited rules; non-securable
        /// ancestors are passed over. For example, for item C under B (inherited) under A
        /// (explicit), B is skipped and A's key is returned. The result is null if the chain
        /// reaches an empty link without a match.
        /// </summary>
        private string GetInheritedFromContentKey(IContent content)
        {
            var link = content.ParentLink;
            while (ContentReference.IsNullOrEmpty(link) is false)
            {
                var parent = _epiRepository.Get<IContent>(link, CultureInfo.InvariantCulture);
                if (parent is IContentSecurable securedParent && securedParent.GetContentSecurityDescriptor().IsInherited is false)
                {
                    return ContentKey.FormatAsKey(parent.ContentGuid);
                }

                link = parent.ParentLink;
            }

            return null;
        }
    }
}
