using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    class FloatPropertyValidationSettingsMapper : PropertyValidationSettingsMapper<FloatProperty, IFloatProperty>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IFloatProperty property)
        {
            // Either bound alone emits the setting, with the other left null.
            if (property.Maximum is not null || property.Minimum is not null)
            {
                yield return new RangeFloatNumberValidationSettings
                {
                    Maximum = property.Maximum,
                    Minimum = property.Minimum
                };
            }
        }

        protected override void MapToPublic(FloatProperty property, IPropertyValidationSettings validationSetting)
        {
            // Both bounds are copied as they are, so a null in the setting clears that side of the
            // public model.
            if (validationSetting is RangeFloatNumberValidationSettings rangeFloat)
            {
                property.Minimum = rangeFloat.Minimum;
                property.Maximum = rangeFloat.Maximum;
            }
        }

        protected override void MapToPublic(FloatProperty property, ValidationAttribute serverModelAttribute)
        {
            if (serverModelAttribute is RangeAttribute range)
            {
                // RangeAttribute over int or other types is skipped here, leaving the property
                // unchanged.
                if(range.OperandType == typeof(double) || range.OperandType == typeof(float))
                {
                    property.Minimum = ToDouble(range.Minimum, range.ConvertValueInInvariantCulture);
                    property.Maximum = ToDouble(range.Maximum, range.ConvertValueInInvariantCulture);
                }
            }
        }

        /// <summary>
        /// Accepts a boxed double, a boxed float widened to double, or a string; anything else,
        /// null included, gives null. Widening keeps the float's binary value, so 0.1f arrives as
        /// about 0.10000000149, not 0.1.
        /// </summary>
        internal static double? ToDouble(object value, bool convertInvariant)
        {
            if (value is double doubleValue)
            {
                return doubleValue;
            }

            if (value is float floatValue)
            {
                return floatValue;
            }

            if (value is string strValue)
            {
                var converter = TypeDescriptor.GetConverter(typeof(double));
                // With convertInvariant false the string is read in the current culture, so
                // whether "1.5" or "1,5" parses depends on the thread's culture; a malformed
                // string makes the converter throw.
                return (double?)(convertInvariant ? converter.ConvertFromInvariantString(strValue) : converter.ConvertFromString(strValue));
            }

            return null;
        }
    }
}
