/*
 * Converts date-time range limits between the public DateTimeProperty model and the CMS validation
 * settings. MapToInternal emits one RangeDateValidationSettings when at least one bound is set,
 * storing each offset as its UTC DateTime. The two MapToPublic overloads fill Minimum and Maximum
 * back in, either from a stored RangeDateValidationSettings or from a DataAnnotations
 * RangeAttribute declared over DateTime. ToDateTimeOffset turns the string bounds of such an
 * attribute into offsets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    class DateTimePropertyValidationSettingsMapper : PropertyValidationSettingsMapper<DateTimeProperty, IDateTimeProperty>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IDateTimeProperty property)
        {
            // A single bound is enough to emit the setting; the other stays null, so an open-ended
            // range survives the round trip.
            if (property.Maximum is not null || property.Minimum is not null)
            {
                yield return new RangeDateValidationSettings
                {
                    Maximum = property.Maximum?.UtcDateTime, 
                    Minimum = property.Minimum?.UtcDateTime
                };
            }
        }

        protected override void MapToPublic(DateTimeProperty property, IPropertyValidationSettings validationSetting)
        {
            if(validationSetting is RangeDateValidationSettings rangeDate)
            {
                // A null bound stays null instead of being cast, so a one-sided range keeps its
                // missing side.
                property.Minimum = rangeDate.Minimum is null ? null : (DateTimeOffset)rangeDate.Minimum;
                property.Maximum = rangeDate.Maximum is null ? null : (DateTimeOffset)rangeDate.Maximum;
            }
        }

        protected override void MapToPublic(DateTimeProperty property, ValidationAttribute serverModelAttribute)
        {
            // Ranges over any other operand type leave the property untouched.
            if(serverModelAttribute is RangeAttribute range && range.OperandType == typeof(DateTime))
            {
                property.Minimum = ToDateTimeOffset(range.Minimum, range.ConvertValueInInvariantCulture);
                property.Maximum = ToDateTimeOffset(range.Maximum, range.ConvertValueInInvariantCulture);
            }
        }

        /// <summary>
        /// Only string values are parsed, through the DateTime type converter, in invariant culture
        /// when the attribute asks for it; any non-string value, null included, gives null.
        /// </summary>
        internal static DateTimeOffset? ToDateTimeOffset(object value, bool convertInvariant)
        {
            if (value is string stringValue)
            {
                var converter = TypeDescriptor.GetConverter(typeof(DateTime));
                // A malformed string makes the converter throw rather than return null; a null
                // converter result stays null through the ?. before ToTimeStamp.
                return ((DateTime?)(convertInvariant ? converter.ConvertFromInvariantString(stringValue) : converter.ConvertFromString(stringValue)))?.ToTimeStamp();
            }

            return null;
        }
    }
}
