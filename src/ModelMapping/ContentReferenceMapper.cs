using System;
using System.Globalization;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Dalnonix.Cms.Preview1.Content.Models;
using ContentReference = EPiServer.Core.ContentReference;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping
{
    /// <summary>
    /// Converts between repository links and public keys, including containers and asset owners,
    /// for both live and deleted content.
    /// </summary>
    internal class ContentReferenceMapper
    {
        private readonly IPermanentLinkMapper _permanentLinkMapper;
        private readonly IParentRestoreRepository _parentRestoreRepository;
        private readonly ContentAssetHelper _contentAssetHelper;
        private readonly EPiContentRepository _epiLoader;

        public ContentReferenceMapper(
            IPermanentLinkMapper permanentLinkMapper,
            IParentRestoreRepository parentRestoreRepository,
            ContentAssetHelper contentAssetHelper,
            EPiContentRepository epiLoader)
        {
            _permanentLinkMapper = permanentLinkMapper ?? throw new ArgumentNullException(nameof(permanentLinkMapper));
            _parentRestoreRepository =
                parentRestoreRepository ?? throw new ArgumentNullException(nameof(parentRestoreRepository));
            _contentAssetHelper =
                contentAssetHelper ?? throw new ArgumentNullException(nameof(contentAssetHelper));
            _epiLoader = epiLoader ?? throw new ArgumentNullException(nameof(epiLoader));
        }

        /// <summary>
        /// If the provided <paramref name="contentLink"/>doesn't exist the result will be <see cref="Content.Models.ContentReference.Empty"/>.
        /// </summary>
        /// <param name="contentLink"><see cref="EPiServer.Core.ContentReference"/> to map.</param>
        /// <returns><see cref="Content.Models.ContentReference"/></returns>
        public Content.Models.ContentReference MapToPublic(ContentReference contentLink)
        {
            // Null or empty links map to the public Empty reference, not null.
            if (ContentReference.IsNullOrEmpty(contentLink)) return Content.Models.ContentReference.Empty;

            var permanentLink = _permanentLinkMapper.Find(contentLink);
            return permanentLink is not null
                ? new Content.Models.ContentReference(ContentKey.FormatAsKey(permanentLink.Guid))
                {
                    Version = contentLink.WorkID > 0
                        ? contentLink.WorkID.ToString(CultureInfo.InvariantCulture)
                        : ""
                }
                : Content.Models.ContentReference.Empty;
        }

        /// <summary>
        /// Maps from a content key to a <see cref="ContentReference"/>.
        /// </summary>
        /// <param name="key">Content key to map.</param>
        /// <returns><see cref="EPiServer.Core.ContentReference"/> or if not found <see cref="ContentReference.EmptyReference"/>.</returns>
        public ContentReference MapToInternal(string key)
        {
            // Unknown keys give EmptyReference, not null.
            return _epiLoader.GetContent(key, false, false, false, true)?.ContentLink ?? ContentReference.EmptyReference;
        }

        /// <summary>
        /// Maps a internal/public <see cref="ContentReference"/> hybrid to a raw <see cref="ContentReference"/>
        /// </summary>
        public ContentReference MapToInternal(Content.Models.ContentReference contentReference)
        {
            return _epiLoader.GetContent(contentReference, false, false, false, false, true)?.ContentLink ?? ContentReference.EmptyReference;
        }

        /// <summary>
        /// Maps only to a container key with potential (container) link fallbacks (for deleted content).
        /// </summary>
        /// <param name="content"><see cref="IContent"/> representing the model that the container is resolved for.</param>
        public string MapToPublicContainer(IContent content)
        {
            //If we get content that is in the waste basket we need to handle that differently
            if (content.IsDeleted && content.ParentLink == ContentReference.WasteBasket)
            {
                var previousParent = _parentRestoreRepository.GetParentLink(content.ContentLink);
                // A missing previous parent maps to Empty, whose key is returned.
                return MapToPublic(previousParent)?.Key ?? string.Empty;
            }

            //Note: Gets truncated when returned to the client so no special handling of the container for assets
            return MapToPublic(content.ParentLink).Key;
        }

        /// <summary>
        /// Maps from a container <see cref="Content.Models.ContentReference.Key"/> to a <see cref="ContentReference"/>.
        /// </summary>
        public ContentReference MapToInternalContainer(string container)
        {
            // Blank or whitespace containers map to EmptyReference without a lookup.
            if (string.IsNullOrWhiteSpace(container))
            {
                return ContentReference.EmptyReference;
            }

            return MapToInternal(container);
        }

        /// <summary>
        /// Maps a <see cref="IContent"/> to it's asset owners public key. 
        /// </summary>
        /// <param name="content"><see cref="IContent"/> to map.</param>
        /// <returns>The public key of the owner.</returns>
        /// <remarks>If the provided <paramref name="content"/> isn't an asset this method returns <see langword="null"/>.</remarks>
        public string MapToPublicOwner(IContent content)
        {
            // Any failure in owner lookup is swallowed and reported as null, meaning "not an
            // asset".
            try
            {
                var possibleAssetLink = content.ContentLink;

                //Use previous parent when handling content in the waste basket
                if (content.IsDeleted && content.ParentLink == ContentReference.WasteBasket)
                {
                    var previousParent = _parentRestoreRepository.GetParentLink(content.ContentLink);

                    //If the material has an asset owner on a different tree (globally) use this one instead of
                    //looking up the parent which will act like if the content should product a container error.
                    if (_epiLoader.GetContent(previousParent, true, true, true) is IContentAsset previousParentAsAsset &&
                        previousParentAsAsset.ContentOwnerID != Guid.Empty)
                    {
                        return $"{ContentKey.FormatAsKey(previousParentAsAsset.ContentOwnerID)}";
                    }

                    // Otherwise the previous parent is used for the owner lookup in place of the
                    // deleted item.
                    possibleAssetLink = previousParent;
                }

                var publicAssetOwner = _contentAssetHelper.GetAssetOwner(possibleAssetLink);

                return publicAssetOwner is not null ? $"{ContentKey.FormatAsKey(publicAssetOwner.ContentGuid)}" : null;
            }
            catch (Exception)
            {
                //EPi throws ArgumentOutOfRangeException when we get unique content types that doesn't adhere to their "folder as tenant" system
                //We catch all exceptions because we don't want to break anything 
            }

            return null;
        }

        /// <summary>
        /// Maps a owner key to a <see cref="EPiServer.Core.ContentAssetFolder"/> and map it back to a <see cref="ContentReference"/>.
        /// </summary>
        /// <param name="owner">Owner key to map.</param>
        /// <param name="createAssetFolderIfMissing">Controls if the asset folder should be created if it doesn't exist.</param>
        /// <returns>The asset folder as a <see cref="ContentReference"/> if successful otherwise <see cref="ContentReference.EmptyReference"/>.</returns>
        public ContentReference MapToInternalOwner(string owner, bool createAssetFolderIfMissing)
        {
            //First parse the provided owner
            var ownerReference = MapToInternal(owner);
            // An owner key that does not resolve to content is rejected before any folder is read
            // or created.
            if (ContentReference.IsNullOrEmpty(ownerReference)) //If the owner reference is unavailable or not an asset owner
            {
                return ContentReference.EmptyReference;
            }

            //Then we check if the owner has an asset folder.
            try
            {
                // A folder that is missing and not created gives EmptyReference.
                return (createAssetFolderIfMissing
                           ? _contentAssetHelper.GetOrCreateAssetFolder(ownerReference)
                           : _contentAssetHelper.GetAssetFolder(ownerReference))?.ContentLink ?? ContentReference.EmptyReference;
            }
            catch (Exception)
            {
                //EPi throws ArgumentOutOfRangeException when creating an asset folder for globally unique content types that
                //doesn't adhere to their "folder as tenant" system because some other type that has an asset on the same
                //tree has created an asset folder
            }

            // A failure while getting or creating the folder ends here too, so callers only ever
            // need to check for empty.
            return ContentReference.EmptyReference; //If the owner is missing or couldn't create an asset folder return empty
        }
    }
}
