/*
 * Property settings that hold an editor name and a string dictionary of editor settings, kept in
 * the dynamic data store.
 */
using EPiServer.Core.PropertySettings;
using EPiServer.Data.Dynamic;
using System.Collections.Generic;

namespace Dalnonix.Cms.Preview1.Content
{
    [EPiServerDataStore(AutomaticallyRemapStore = true)]
    internal sealed class PropertyEditorSettings : PropertySettingsBase
    {
        public string? Editor { get; set; }
        public IDictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The defaults are a new instance with no editor and an empty settings dictionary.
        /// </summary>
        public override IPropertySettings GetDefaultValues()
        {
            return new PropertyEditorSettings();
        }
    }
}
