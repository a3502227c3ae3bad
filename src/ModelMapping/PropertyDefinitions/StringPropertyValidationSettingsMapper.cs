/*
 * Maps string property validation both ways. Public length and pattern values become the host's
 * validation settings, and host settings or data-annotation attributes are copied back onto a
 * public string property. Each setting or attribute fills only the members it covers, and any
 * other kind is ignored.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

using EPiServer.Validation;

using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.PropertyDefinitions;

internal class StringPropertyValidationSettingsMapper : PropertyValidationSettingsMapper<StringProperty, IStringProperty>
{
    protected override IEnumerable<IPropertyValidationSettings> MapToInternal(IStringProperty property)
    {
        // One length setting holds both bounds, and a bound left null stays null: MaximumLength 50
        // alone gives Maximum 50 with no Minimum.
        if (property.MaximumLength != null || property.MinimumLength != null)
        {
            yield return new LengthValidationSettings
            {
                Maximum = property.MaximumLength,
                Minimum = property.MinimumLength
            };
        }
        if (!string.IsNullOrEmpty(property.Pattern))
        {
            // Patterns are stored for ECMAScript matching, and these options are not copied back
            // by MapToPublic.
            yield return new RegularExpressionValidationSettings
            {
                Pattern = property.Pattern,
                Options = RegexOptions.ECMAScript
            };
        }
    }

    #region PublicMapping
    protected override void MapToPublic(StringProperty property, IPropertyValidationSettings validationSetting)
    {
        switch (validationSetting)
        {
            case LengthValidationSettings ls:
                property.MinimumLength = ls.Minimum;
                property.MaximumLength = ls.Maximum;
                break;

            case RegularExpressionValidationSettings rs:
                property.Pattern = rs.Pattern;
                break;
        }
    }

    protected override void MapToPublic(StringProperty property, ValidationAttribute serverModelAttribute)
    {
        switch (serverModelAttribute)
        {

            case MinLengthAttribute ml:
                property.MinimumLength = ml.Length;
                break;

            case MaxLengthAttribute ml:
                property.MaximumLength = ml.Length;
                break;

            // StringLength sets both bounds, so its default MinimumLength of 0 becomes the public
            // minimum too. When several attributes are mapped, the later call overwrites the
            // earlier one.
            case StringLengthAttribute sl:
                property.MinimumLength = sl.MinimumLength;
                property.MaximumLength = sl.MaximumLength;
                break;

            case RegularExpressionAttribute rx:
                property.Pattern = rx.Pattern;
                break;
        }
    }
    #endregion
}
