/*
 * Defines the base contract for translating a property's validation rules between the public
 * content-type model and the CMS validation settings. A caller tests a property type with CanMap,
 * then calls MapToInternal to produce settings or MapToPublic to fill a writable property from
 * settings or DataAnnotations attributes. The generic layer does the type checks and loops, so
 * concrete mappers implement only per-item conversions for one property type. Properties of the
 * wrong type are skipped rather than rejected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    /// <summary>
    /// Non-generic surface, so mappers for different property types can be handled through one
    /// type.
    /// </summary>
    abstract class PropertyValidationSettingsMapper
    {
        public abstract bool CanMap(Type propertyToMap);
        public abstract void MapToPublic(ContentTypeProperty property, IEnumerable<IPropertyValidationSettings> validationSettings);
        public abstract void MapToPublic(ContentTypeProperty property, IEnumerable<ValidationAttribute> serverModelAttributes);
        public abstract IEnumerable<IPropertyValidationSettings> MapToInternal(IContentTypeProperty property);
    }

    abstract class PropertyValidationSettingsMapper<TWritable, TReadOnly> : PropertyValidationSettingsMapper
        where TWritable : ContentTypeProperty
        where TReadOnly : IContentTypeProperty
    {
        /// <summary>
        /// True when the given type implements the read-only interface or derives from the writable
        /// class; for an integer mapper, IntegerProperty and IIntegerProperty both pass.
        /// </summary>
        public override bool CanMap(Type propertyToMap) => typeof(TReadOnly).IsAssignableFrom(propertyToMap) || typeof(TWritable).IsAssignableFrom(propertyToMap);

        /// <summary>
        /// A property of another type yields an empty sequence rather than an error.
        /// </summary>
        public override IEnumerable<IPropertyValidationSettings> MapToInternal(IContentTypeProperty property)
        {
            if(property is TReadOnly cast)
            {
                return MapToInternal(cast);
            }

            return Enumerable.Empty<IPropertyValidationSettings>();
        }

        /// <summary>
        /// A property of another type is left as it is.
        /// </summary>
        public override void MapToPublic(ContentTypeProperty property, IEnumerable<IPropertyValidationSettings> validationSettings)
        {
            if (property is TWritable cast)
            {
                MapToPublic(cast, validationSettings);
            }
        }

        /// <summary>
        /// A property of another type is left as it is.
        /// </summary>
        public override void MapToPublic(ContentTypeProperty property, IEnumerable<ValidationAttribute> serverModelAttributes)
        {
            if (property is TWritable cast)
            {
                MapToPublic(cast, serverModelAttributes);
            }
        }

        /// <summary>
        /// Implementations may yield nothing when the property sets no limits.
        /// </summary>
        protected abstract IEnumerable<IPropertyValidationSettings> MapToInternal(TReadOnly property);

        /// <summary>
        /// Virtual so the list mapper can also run its count mapping for each setting.
        /// </summary>
        protected virtual void MapToPublic(TWritable property, IEnumerable<IPropertyValidationSettings> validationSettings)
        {
            foreach (var validationSetting in validationSettings)
            {
                MapToPublic(property, validationSetting);
            }
        }

        /// <summary>
        /// Called once per setting; implementations ignore setting kinds that are not theirs.
        /// </summary>
        protected abstract void MapToPublic(TWritable property, IPropertyValidationSettings validationSetting);

        /// <summary>
        /// Virtual for the same reason as the settings loop; the list mapper overrides both.
        /// </summary>
        protected virtual void MapToPublic(TWritable property, IEnumerable<ValidationAttribute> serverModelAttributes)
        {
            foreach (var serverModelAttribute in serverModelAttributes)
            {
                MapToPublic(property, serverModelAttribute);
            }
        }

        /// <summary>
        /// Called once per attribute; attributes of unknown kinds are expected to leave the
        /// property unchanged.
        /// </summary>
        protected abstract void MapToPublic(TWritable property, ValidationAttribute serverModelAttribute);
    }
}
