/*
 * Round-trips a manifest through ContentSerializer. The manifest holds one property group and one
 * content type with a string, a string-list and a component property. The test checks that the
 * JSON uses camel-case names and that writing what was read gives the same text. It also checks
 * that each property comes back as its own class with its class-specific settings.
 */
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Tests;

public class ContentSerializerTests
{
	[Fact]
	public void Manifest_round_trips_with_each_property_read_as_its_class()
	{
		var contentType = new ContentType("article", (ContentBaseType)"page")
		{
			DisplayName = "Article",
			Features = [ContentTypeFeature.Localization],
			Usage = [ContentTypeUsage.Instance],
			MayContainTypes = ["*"],
			Properties =
			{
				["title"] = new StringProperty { Group = "content", Required = true, MaximumLength = 80 },
				["tags"] = new StringListProperty { Format = "json", MaximumItems = 5, Items = { MaximumLength = 20 } },
				["link"] = new ComponentProperty("link") { Localized = true },
			},
		};
		var manifest = new Manifest
		{
			LastModified = new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero),
			PropertyGroups = [new PropertyGroup("content") { DisplayName = "Content", SortOrder = 10 }],
			ContentTypes = [contentType],
		};
		var serializer = new ContentSerializer();

		var json = serializer.Serialize(manifest);
		var read = serializer.Deserialize<Manifest>(json)!;

		Assert.Contains("\"propertyGroups\":[{\"key\":\"content\"", json);
		// At least one property is written with the JSON type "array".
		Assert.Contains("\"type\":\"array\"", json);
		// Serializing the read manifest must reproduce the text exactly, so no setting is lost or
		// reordered.
		Assert.Equal(json, serializer.Serialize(read));
		Assert.Equal(manifest.LastModified, read.LastModified);
		var properties = read.ContentTypes.Single().AsWritable().Properties;
		Assert.Equal(80, Assert.IsType<StringProperty>(properties["title"]).MaximumLength);
		Assert.Equal(20, Assert.IsType<StringListProperty>(properties["tags"]).Items.MaximumLength);
		Assert.Equal("link", Assert.IsType<ComponentProperty>(properties["link"]).ContentType);
	}
}
