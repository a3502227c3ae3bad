/// <summary>
/// String keys naming the url, text, title and target property values.
/// </summary>
internal static class ContentPropertyConstants
{
    public const string Url = "url";
    public const string Text = "text";
    public const string Title = "title";
    public const string Target = "target";
}
