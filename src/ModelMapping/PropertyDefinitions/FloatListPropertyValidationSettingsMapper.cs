using System.Collections.Generic;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    class FloatListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper<FloatListItem, IFloatListItem>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IListProperty<IFloatListItem> property)
        {
            // Either bound alone emits the setting, with the other left null.
            if (property.Items.Maximum is not null || property.Items.Minimum is not null)
            {
                yield return new ItemRangeFloatNumberValidationSettings
                {
                    Maximum = property.Items.Maximum, 
                    Minimum = property.Items.Minimum
                };
            }
        }

        protected override void MapToPublic(ListProperty<FloatListItem, IFloatListItem> property, IPropertyValidationSettings validationSetting)
        {
            // Other setting kinds, such as the item count, are matched by the base class loop, so
            // this overload ignores them.
            if (validationSetting is ItemRangeFloatNumberValidationSettings rangeFloat)
            {
                property.Items.Minimum = rangeFloat.Minimum;
                property.Items.Maximum = rangeFloat.Maximum;
            }
        }

        protected override void MapToPublic(ListProperty<FloatListItem, IFloatListItem> property, System.ComponentModel.DataAnnotations.ValidationAttribute serverModelAttribute)
        {
            if (serverModelAttribute is EPiServer.DataAnnotations.ItemRangeAttribute range)
            {
                // An ItemRangeAttribute over any other operand type, int for example, leaves the
                // item limits as they are.
                if (range.OperandType == typeof(double) || range.OperandType == typeof(float))
                {
                    property.Items.Minimum = FloatPropertyValidationSettingsMapper.ToDouble(range.Minimum, range.ConvertValueInInvariantCulture);
                    property.Items.Maximum = FloatPropertyValidationSettingsMapper.ToDouble(range.Maximum, range.ConvertValueInInvariantCulture);
                }
            }
        }
    }
}
