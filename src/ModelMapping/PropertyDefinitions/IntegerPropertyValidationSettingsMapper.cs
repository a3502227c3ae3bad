/*
 * Converts integer range limits between the public IntegerProperty model and the CMS validation
 * settings. A set Minimum or Maximum goes out as one RangeNumberValidationSettings. The limits
 * come back from that setting or from a RangeAttribute whose operand type is int. ToInt32 converts
 * the attribute's bound values and is also used by the integer list mapper.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    class IntegerPropertyValidationSettingsMapper : PropertyValidationSettingsMapper<IntegerProperty, IIntegerProperty>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IIntegerProperty property)
        {
            // A one-sided range still emits the setting, with the missing bound null.
            if (property.Maximum is not null || property.Minimum is not null)
            {
                yield return new RangeNumberValidationSettings
                {
                    Maximum = property.Maximum,
                    Minimum = property.Minimum
                };
            }
        }

        protected override void MapToPublic(IntegerProperty property, IPropertyValidationSettings validationSetting)
        {
            if(validationSetting is RangeNumberValidationSettings rangeInteger)
            {
                property.Minimum = rangeInteger.Minimum;
                property.Maximum = rangeInteger.Maximum;
            }
        }

        protected override void MapToPublic(IntegerProperty property, ValidationAttribute serverModelAttribute)
        {
            // Both conditions must hold; a RangeAttribute over double is left to the float
            // mapper's own check.
            if (serverModelAttribute is RangeAttribute range && range.OperandType == typeof(int))
            {
                property.Minimum = ToInt32(range.Minimum, range.ConvertValueInInvariantCulture);
                property.Maximum = ToInt32(range.Maximum, range.ConvertValueInInvariantCulture);
            }
        }

        /// <summary>
        /// Only a boxed int or a string is converted; a boxed long or short, like null, yields
        /// null.
        /// </summary>
        internal static int? ToInt32(object value, bool convertInvariant)
        {
            if (value is int intValue)
            {
                return intValue;
            }

            if (value is string strValue)
            {
                var converter = TypeDescriptor.GetConverter(typeof(int));
                // A non-numeric string, or one outside the Int32 range such as "3000000000", makes
                // the converter throw.
                return (int?)(convertInvariant ? converter.ConvertFromInvariantString(strValue) : converter.ConvertFromString(strValue));
            }

            return null;
        }
    }
}
