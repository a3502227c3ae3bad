/*
 * Maps per-item integer limits of a list of integer items between the public list model and the
 * CMS. The item count is handled by the generic list base class. This class adds the Items.Minimum
 * and Items.Maximum pair, sent out as ItemRangeNumberValidationSettings. It reads the pair back
 * from those settings or from an ItemRangeAttribute over int, whose bounds are converted by
 * IntegerPropertyValidationSettingsMapper.ToInt32.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using System.Collections.Generic;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    class IntegerListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper<IntegerListItem, IIntegerListItem>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IListProperty<IIntegerListItem> property)
        {
            // One bound is enough to emit the setting.
            if (property.Items.Maximum is not null || property.Items.Minimum is not null)
            {
                yield return new ItemRangeNumberValidationSettings
                {
                    Maximum = property.Items.Maximum, 
                    Minimum = property.Items.Minimum
                };
            }
        }

        protected override void MapToPublic(ListProperty<IntegerListItem, IIntegerListItem> property, IPropertyValidationSettings validationSetting)
        {
            // Settings of other kinds fall through here; the base class loop offers them to the
            // item count mapping as well.
            if (validationSetting is ItemRangeNumberValidationSettings rangeFloat)
            {
                property.Items.Minimum = rangeFloat.Minimum;
                property.Items.Maximum = rangeFloat.Maximum;
            }
        }

        protected override void MapToPublic(ListProperty<IntegerListItem, IIntegerListItem> property, System.ComponentModel.DataAnnotations.ValidationAttribute serverModelAttribute)
        {
            // The operand type must be exactly int; an ItemRangeAttribute over long or double is
            // ignored.
            if (serverModelAttribute is EPiServer.DataAnnotations.ItemRangeAttribute range && range.OperandType == typeof(int))
            {
                property.Items.Minimum = IntegerPropertyValidationSettingsMapper.ToInt32(range.Minimum, range.ConvertValueInInvariantCulture);
                property.Items.Maximum = IntegerPropertyValidationSettingsMapper.ToInt32(range.Maximum, range.ConvertValueInInvariantCulture);
            }
        }
    }
}
