/*
 * Maps validation for list properties in two layers. The non-generic
 * ListPropertyValidationSettingsMapper handles the item count, MinimumItems and MaximumItems, as
 * LengthValidationSettings or as MinLength, MaxLength and ListItems attributes. Its static helpers
 * are shared with the generic abstract class of the same name. That generic class first runs the
 * count mapping for a typed list, then hands the same input to its subclass, which maps the
 * item-level rules. Every helper ignores setting or attribute kinds it does not recognise, so
 * feeding each input to both layers is harmless.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using EPiServer.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    /// <summary>
    /// Base for mappers of lists whose items have a specific type; subclasses supply only the
    /// item-level mapping.
    /// </summary>
    abstract class ListPropertyValidationSettingsMapper<TWritable, TReadOnly> : PropertyValidationSettingsMapper<ListProperty<TWritable, TReadOnly>, IListProperty<TReadOnly>>
        where TWritable : ListPropertyItem, TReadOnly, new()
        where TReadOnly : IListPropertyItem
    {
        /// <summary>
        /// Claims only lists of the matching item type, so a float item list is not taken by the
        /// integer list mapper.
        /// </summary>
        public override bool CanMap(Type propertyToMap)
            => typeof(IListProperty<TReadOnly>).IsAssignableFrom(propertyToMap) || typeof(ListProperty<TWritable, TReadOnly>).IsAssignableFrom(propertyToMap);

        /// <summary>
        /// Count settings come first, followed by the subclass's item settings; a property that is
        /// not a matching list gives an empty sequence.
        /// </summary>
        public override IEnumerable<IPropertyValidationSettings> MapToInternal(IContentTypeProperty property)
        {
            if (property is IListProperty<TReadOnly> listProperty)
            {
                // Concat is lazy, so neither iterator runs until the caller enumerates the result.
                return ListPropertyValidationSettingsMapper.MapToValidationSettings(listProperty).Concat(MapToInternal(listProperty));
            }

            return Enumerable.Empty<IPropertyValidationSettings>();
        }

        /// <summary>
        /// Each setting goes first to the count mapping and then to the item mapping, and each one
        /// ignores kinds it does not handle.
        /// </summary>
        protected override void MapToPublic(ListProperty<TWritable, TReadOnly> property, IEnumerable<IPropertyValidationSettings> validationSettings)
        {
            foreach (var validationSetting in validationSettings)
            {
                ListPropertyValidationSettingsMapper.MapFromValidationSettings(property, validationSetting);
                MapToPublic(property, validationSetting);
            }
        }

        /// <summary>
        /// Attributes run in their given order, so where two attributes set the same bound the
        /// later one wins.
        /// </summary>
        protected override void MapToPublic(ListProperty<TWritable, TReadOnly> property, IEnumerable<ValidationAttribute> serverModelAttributes)
        {
            foreach (var serverModelAttribute in serverModelAttributes)
            {
                ListPropertyValidationSettingsMapper.MapFromValidationAttribute(property, serverModelAttribute);
                MapToPublic(property, serverModelAttribute);
            }
        }
    }

    /// <summary>
    /// Maps only the item count of lists with untyped items; the static members below are also used
    /// by the generic class.
    /// </summary>
    class ListPropertyValidationSettingsMapper : PropertyValidationSettingsMapper<ListProperty, IListProperty>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IListProperty property)
        {
            if (property.MinimumItems is not null || property.MaximumItems is not null)
            {
                yield return new LengthValidationSettings
                {
                    Maximum = property.MaximumItems,
                    Minimum = property.MinimumItems
                };
            }
        }

        protected override void MapToPublic(ListProperty property, IPropertyValidationSettings validationSetting)
        {
            MapFromValidationSettings(property, validationSetting);
        }

        protected override void MapToPublic(ListProperty property, ValidationAttribute serverModelAttribute)
        {
            MapFromValidationAttribute(property, serverModelAttribute);
        }

        /// <summary>
        /// Same output as MapToInternal, but static so the generic class can reach it without an
        /// instance of this one.
        /// </summary>
        internal static IEnumerable<IPropertyValidationSettings> MapToValidationSettings(IListProperty property)
        {
            if (property.MinimumItems is not null || property.MaximumItems is not null)
            {
                yield return new LengthValidationSettings
                {
                    Maximum = property.MaximumItems,
                    Minimum = property.MinimumItems
                };
            }
        }

        internal static void MapFromValidationSettings(ListProperty property, IPropertyValidationSettings validationSetting)
        {
            // The exact-type check lets a subclass of LengthValidationSettings fall through, so a
            // derived setting never overwrites the list's item count.
            if (validationSetting is LengthValidationSettings lengthValidation && lengthValidation.GetType() == typeof(LengthValidationSettings))
            {
                property.MinimumItems = lengthValidation.Minimum;
                property.MaximumItems = lengthValidation.Maximum;
            }
        }

        internal static void MapFromValidationAttribute(ListProperty property, ValidationAttribute serverModelAttribute)
        {
            // MinLength and MaxLength each set one bound and keep the other, so the two combine on
            // one property; ListItems sets both and overwrites whatever an earlier attribute set.
            if (serverModelAttribute is MinLengthAttribute minLength)
            {
                property.MinimumItems = minLength.Length;
            }
            else if (serverModelAttribute is MaxLengthAttribute maxLength)
            {
                property.MaximumItems = maxLength.Length;
            }
            else if (serverModelAttribute is ListItemsAttribute listItems)
            {
                property.MinimumItems = listItems.Minimum;
                property.MaximumItems = listItems.Maximum;
            }
        }
    }
}
