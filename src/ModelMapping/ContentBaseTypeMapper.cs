/*
 * Translates between EPiServer ContentTypeBase values and public ContentBaseType values in both
 * directions, treating EPiServer's Block as the public Component. MapToPublic works from the
 * lowercased text of the source. MapToInternal accepts a value only if it is defined publicly or
 * the injected resolver recognises it, and otherwise throws InvalidContentBaseTypeException.
 */
#region

using System;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using Dalnonix.Cms.Preview1.Content.Models;

#endregion

namespace Dalnonix.Cms.Preview1.Content.ModelMapping
{
    internal class ContentBaseTypeMapper
    {
        /// <summary>
        /// Consulted only by MapToInternal to accept base types that ContentBaseType does not
        /// define.
        /// </summary>
        private readonly IContentTypeBaseResolver _epiContentTypeBaseResolver;


        /// <summary>
        ///     Initializes a new instance of the <see cref="ContentBaseTypeMapper" /> class.
        /// </summary>
        protected ContentBaseTypeMapper()
        {
        }


        public ContentBaseTypeMapper(IContentTypeBaseResolver epiContentTypeBaseResolver)
        {
            _epiContentTypeBaseResolver = epiContentTypeBaseResolver ?? throw new ArgumentNullException(nameof(epiContentTypeBaseResolver));
        }


        public virtual ContentBaseType MapToPublic(ContentTypeBase source)
        {
            // NOTE: In Dalnonix CMS the "Block" base type is named "Component" in the new Content Models.
            var sourceValue = source.ToString()?.ToLowerInvariant() ?? string.Empty;

            // For example, "Block" lowercases to "block" and becomes Component, while "Page"
            // becomes the ContentBaseType cast from "page". A null ToString result yields an empty
            // value.
            return sourceValue switch
            {
                "block" => ContentBaseType.Component,
                _       => (ContentBaseType) sourceValue,
            };
        }


        public virtual ContentTypeBase MapToInternal(ContentBaseType baseType)
        {
            // An empty base type maps to Undefined instead of throwing.
            if (baseType.Length == 0)
            {
                return ContentTypeBase.Undefined;
            }

            if (baseType == ContentBaseType.Component)
            {
                return ContentTypeBase.Block;
            }

            var contentTypeBase = (ContentTypeBase) baseType.ToString();

            // A value that converts to Block without being Component falls through to the
            // exception, so Block is returned only for Component.
            if (contentTypeBase != ContentTypeBase.Block)
            {
                // A non-null resolver result lets base types unknown to ContentBaseType pass.
                if (ContentBaseType.IsDefined(baseType) || _epiContentTypeBaseResolver.Resolve(contentTypeBase) != null)
                {
                    return contentTypeBase;
                }
            }

            throw new InvalidContentBaseTypeException($"The base type '{baseType}' is not supported.");
        }
    }
}
