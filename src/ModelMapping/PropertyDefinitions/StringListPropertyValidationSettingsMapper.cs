/*
 * Maps the item-level rules of a list of strings between the public model and the CMS validation
 * settings, on top of the item count handled by the generic list base class. Item length bounds
 * travel as ItemLengthValidationSettings or an ItemStringLengthAttribute. A pattern travels as
 * ItemRegularExpressionValidationSettings or an ItemRegularExpressionAttribute. Outgoing, each
 * rule is emitted only when set, so a list can produce none, one or two settings.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EPiServer.DataAnnotations;
using EPiServer.Validation;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions
{
    class StringListPropertyValidationSettingsMapper : ListPropertyValidationSettingsMapper<StringListItem, IStringListItem>
    {
        protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IListProperty<IStringListItem> property)
        {
            // One length bound is enough to emit the setting.
            if (property.Items.MaximumLength is not null || property.Items.MinimumLength is not null)
            {
                yield return new ItemLengthValidationSettings
                {
                    Maximum = property.Items.MaximumLength,
                    Minimum = property.Items.MinimumLength
                };
            }

            // Null and empty patterns both count as no pattern, so an empty string never becomes a
            // match-everything regex.
            if (!string.IsNullOrEmpty(property.Items.Pattern))
            {
                // ECMAScript mode restricts .NET regex behaviour, for example \d then matches only
                // ASCII 0-9.
                yield return new ItemRegularExpressionValidationSettings
                {
                    Pattern = property.Items.Pattern,
                    Options = RegexOptions.ECMAScript
                };
            }
        }

        protected override void MapToPublic(ListProperty<StringListItem, IStringListItem> property, IPropertyValidationSettings validationSetting)
        {
            if (validationSetting is ItemLengthValidationSettings lengthValidation)
            {
                property.Items.MinimumLength = lengthValidation.Minimum;
                property.Items.MaximumLength = lengthValidation.Maximum;
            }
            else if (validationSetting is ItemRegularExpressionValidationSettings regexValidation)
            {
                // Only the pattern text is read here; the setting's Options are not copied to the
                // public model.
                property.Items.Pattern = regexValidation.Pattern;
            }
        }

        protected override void MapToPublic(ListProperty<StringListItem, IStringListItem> property, System.ComponentModel.DataAnnotations.ValidationAttribute serverModelAttribute)
        {
            if (serverModelAttribute is ItemStringLengthAttribute itemStringLength)
            {
                // Both lengths are copied together, overwriting any earlier value for either
                // bound.
                property.Items.MinimumLength = itemStringLength.MinimumLength;
                property.Items.MaximumLength = itemStringLength.MaximumLength;
            }
            else if (serverModelAttribute is ItemRegularExpressionAttribute itemRegularExpression)
            {
                property.Items.Pattern = itemRegularExpression.Pattern;
            }
        }
    }
}
