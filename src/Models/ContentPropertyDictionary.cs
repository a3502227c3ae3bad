namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// Property values of content by property key; keys are compared without regard to case.
    /// </summary>
    public sealed class ContentPropertyDictionary : Dictionary<string, object?>
    {
        public ContentPropertyDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
