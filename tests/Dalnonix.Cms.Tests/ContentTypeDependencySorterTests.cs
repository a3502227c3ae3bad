/*
 * Checks that SortAndVerify places each content type after the types it references through
 * MayContainTypes, component properties or allowed reference types. Unresolved or circular
 * references must raise InvalidDependencyException, with one detail per problem.
 */
using Dalnonix.Cms.Preview1.Content.Manifests;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Tests;

public class ContentTypeDependencySorterTests
{
	private static ContentType Type(string key, params string[] mayContain) => new(key, (ContentBaseType)"page") { MayContainTypes = mayContain };

	[Fact]
	public void Orders_each_type_after_the_types_it_depends_on()
	{
		// "*", "media" and the self-reference "page" add no ordering constraint and raise no
		// error, even though "media" is not among the given types.
		var page = Type("page", "*", "media", "page", "article");
		var article = Type("article");
		article.Properties["teaser"] = new ComponentProperty("teaser");
		article.Properties["related"] = new ContentReferenceListProperty { Items = { AllowedTypes = ["news"] } };
		var teaser = Type("teaser");
		// "existing" resolves through the second argument, the types already present, and is not
		// returned in the result.
		teaser.Properties["links"] = new ComponentListProperty("existing");
		var news = Type("news");

		var sorted = ContentTypeDependencySorter.SortAndVerify([page, article, teaser, news], [Type("existing")]);

		Assert.Equal(["teaser", "news", "article", "page"], sorted.Select(x => x.Key));
	}

	[Fact]
	public void A_missing_dependency_is_the_message()
	{
		var exception = Assert.Throws<InvalidDependencyException>(
			() => ContentTypeDependencySorter.SortAndVerify([Type("page", "gone")], []));

		Assert.Equal("Content type 'page' has a dependency on 'gone' that could not be resolved.", exception.Message);
		Assert.Equal([exception.Message], exception.Details);
	}

	[Fact]
	public void A_circular_dependency_lists_each_type_of_the_circle()
	{
		var exception = Assert.Throws<InvalidDependencyException>(
			() => ContentTypeDependencySorter.SortAndVerify([Type("a", "b"), Type("b", "a"), Type("c")], []));

		// c is outside the circle and gets no entry.
		Assert.Equal(
			["Content type 'a' has a circular dependency through 'b'.", "Content type 'b' has a circular dependency through 'a'."],
			exception.Details);
	}
}
