using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// A group that property definitions are shown in.
    /// </summary>
    public interface IPropertyGroup
    {
        string Key { get; }
        string DisplayName { get; }
        string Source { get; }
        int SortOrder { get; }

        /// <summary>The writable form of this group.</summary>
        PropertyGroup AsWritable();
    }

    /// <inheritdoc cref="IPropertyGroup"/>
    public sealed class PropertyGroup(string key) : IPropertyGroup
    {
        [Required, StringLength(100)]
        public string Key { get; } = key;

        public string DisplayName { get; set; } = string.Empty;

        /// <summary>Where the group comes from: empty when made through the API, "system" or "serverModel".</summary>
        public string Source { get; set; } = string.Empty;

        public int SortOrder { get; set; }

        public IPropertyGroup AsReadOnly() => this;

        public PropertyGroup AsWritable() => this;
    }
}
