/*
 * Checks the text form of ContentReference, an optcontent:/? link with key, locale and version
 * query parameters, and checks that TryParse reads it back.
 */
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Tests;

public class ContentReferenceTests
{
	[Fact]
	public void Formats_the_public_link_without_empty_parts()
	{
		// With no locale or version, only the key parameter is written.
		Assert.Equal("optcontent:/?key=43f936c99b234ea397b261c538ad07c9", new ContentReference("43f936c99b234ea397b261c538ad07c9").ToString());
		Assert.Equal("optcontent:/?key=abc&locale=sv&version=4", new ContentReference("abc", "sv") { Version = "4" }.ToString());
		Assert.Equal("43f936c99b234ea397b261c538ad07c9", ContentKey.FormatAsKey(Guid.Parse("43f936c9-9b23-4ea3-97b2-61c538ad07c9")));
	}

	[Fact]
	public void Parses_its_own_links_and_ignores_other_query_parameters()
	{
		var reference = new ContentReference("abc", "sv-SE", "4");

		Assert.True(ContentReference.TryParse(reference.ToString(), out var parsed));
		Assert.Equal(reference, parsed);
		// The scheme is matched regardless of case, and unknown parameters such as loc are
		// skipped.
		Assert.True(ContentReference.TryParse("OPTCONTENT:/?key=abc&loc=sv&locale=en", out parsed));
		Assert.Equal(new ContentReference("abc", "en"), parsed);
	}

	[Fact]
	public void Refuses_links_of_another_scheme_or_without_a_key()
	{
		Assert.False(ContentReference.TryParse("https://example.com/?key=abc", out _));
		Assert.False(ContentReference.TryParse("optcontent:/?locale=sv", out _));
		// A link with no query part has no key, so it is refused.
		Assert.False(ContentReference.TryParse("optcontent:abc", out _));
		Assert.False(ContentReference.TryParse(null, out _));
	}
}
