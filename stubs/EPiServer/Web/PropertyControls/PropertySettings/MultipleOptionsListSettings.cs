// Stands in for the EPiServer host: the options of a selection property, stored as in-memory settings.
using EPiServer.Core.PropertySettings;

namespace EPiServer.Web.PropertyControls.PropertySettings;

/// <summary>Options by display text.</summary>
public class MultipleOptionsListSettings : PropertySettingsBase
{
    public IDictionary<string, string> ListOptions { get; set; } = new Dictionary<string, string>();

    public override IPropertySettings GetDefaultValues() => new MultipleOptionsListSettings();
}
