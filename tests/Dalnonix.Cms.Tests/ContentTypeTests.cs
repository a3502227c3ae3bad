/*
 * Drives IContentTypeRepository on a fresh Host per test. It covers create, read, update and
 * delete, listing by source and container type, read-only and in-use types, MayContainTypes, and a
 * JSON round trip of every property definition kind. SaveTypedModel writes a type through the
 * native EPiServer type repository with a CLR model class; the add-on lists that type under source
 * "serverModel" and refuses to change it. An update replaces the whole type, so properties left
 * out of it disappear. Property comparisons go through ContentSerializer JSON, so every setting is
 * checked at once.
 */
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using EPiServer.Core;
using Epi = EPiServer.DataAbstraction;

namespace Dalnonix.Cms.Tests;

public class ContentTypeTests
{
	private static readonly ContentBaseType Page = (ContentBaseType)"page";
	/// <summary>
	/// Fixed UTC bounds for the date properties.
	/// </summary>
	private static readonly DateTimeOffset Jan = new(2024, 1, 1, 0, 0, 0, TimeSpan.Zero), Dec = new(2024, 12, 31, 0, 0, 0, TimeSpan.Zero);

	/// <summary>
	/// An empty PageData subclass. Passing it as ModelType marks the saved type as backed by code.
	/// </summary>
	public class TypedPage : PageData;

	private static void SaveTypedModel(Host host) =>
		host.Get<Epi.IContentTypeRepository>().Save(new Epi.ContentType { Name = "typed", Base = new("Page"), ModelType = typeof(TypedPage) });

	[Fact]
	public async Task Content_type_is_created_read_updated_and_deleted()
	{
		using var host = new Host();
		var types = host.Get<IContentTypeRepository>();

		// DisplayName is given only at creation. The update below passes a new definition with two
		// properties.
		var created = await types.CreateAsync(new ContentType("article", Page) { DisplayName = "Article", Properties = { ["title"] = new StringProperty() } }, new());
		var updated = await types.UpdateAsync(new ContentType("article", Page) { Properties = { ["title"] = new StringProperty(), ["count"] = new IntegerProperty() } }, new());

		// A property saved without a group comes back in "Information".
		Assert.Equal(("Article", "Information"), (created.DisplayName, created.Properties["title"].Group));
		// Key lookup ignores case.
		Assert.True(await types.ExistsAsync("ARTICLE"));
		Assert.True(updated.LastModified > created.LastModified);
		Assert.Equal(["count", "title"], (await types.GetAsync("article"))!.Properties.Keys.Order());
		// DeleteAsync returns the removed type, after which the type no longer exists.
		Assert.Equal("article", (await types.DeleteAsync("article", new()))!.Key);
		Assert.False(await types.ExistsAsync("article"));
	}

	[Fact]
	public async Task List_filters_by_source_and_container_and_fills_the_page_with_components()
	{
		using var host = new Host();
		var types = host.Get<IContentTypeRepository>();
		SaveTypedModel(host);
		await types.CreateAsync(new ContentType("teaser", ContentBaseType.Component), new());
		await types.CreateAsync(new ContentType("article", Page) { MayContainTypes = ["teaser"] }, new());
		// Renders a listing as comma-joined keys, a slash and TotalItemCount, for example
		// "teaser/1".
		async Task<string> Keys(ListContentTypeOptions options)
		{
			var page = await types.ListAsync(options);
			return $"{string.Join(",", page.Select(t => t.Key))}/{page.TotalItemCount}";
		}

		// A fresh host already has SystemFolder and link. Adding the typed model and the two
		// created types makes five, and "*" as a source matches all of them.
		Assert.Equal("SystemFolder,typed,teaser,article,link/5", await Keys(new()));
		Assert.Equal("SystemFolder,typed,teaser,article,link/5", await Keys(new() { Sources = ["*"] }));
		Assert.Equal("SystemFolder,typed,teaser/4", await Keys(new() { PageSize = 3 }));
		// Source names group the types: "default" for those created through the repository,
		// "System" for the built-ins, and "serverModel" for the code-backed one.
		Assert.Equal("teaser,article/2", await Keys(new() { Sources = ["default"] }));
		Assert.Equal("SystemFolder,link/2", await Keys(new() { Sources = ["System"] }));
		Assert.Equal("typed/1", await Keys(new() { Sources = ["serverModel"] }));
		// ForContainerType returns the types the named type may contain, here teaser for article.
		// A type without MayContainTypes, or an unknown key, gives an empty page rather than an
		// error.
		Assert.Equal("teaser/1", await Keys(new() { ForContainerType = "article" }));
		Assert.Equal("/0", await Keys(new() { ForContainerType = "teaser" }));
		Assert.Equal("/0", await Keys(new() { ForContainerType = "missing" }));
	}

	[Fact]
	public async Task Taken_keys_conflict_and_system_typed_and_component_types_are_read_only()
	{
		using var host = new Host();
		var types = host.Get<IContentTypeRepository>();
		SaveTypedModel(host);
		await types.CreateAsync(new ContentType("article", Page), new());

		// Keys conflict regardless of case, and a built-in key such as link is also taken.
		await Assert.ThrowsAsync<ConflictingResourceException>(() => types.CreateAsync(new ContentType("Article", Page), new()));
		await Assert.ThrowsAsync<ConflictingResourceException>(() => types.CreateAsync(new ContentType("link", ContentBaseType.Component), new()));
		// Built-in and code-backed types refuse both update and delete.
		foreach (var key in new[] { "link", "SystemFolder", "typed" })
		{
			await Assert.ThrowsAsync<RestrictedResourceException>(() => types.UpdateAsync(new ContentType(key, Page), new()));
			await Assert.ThrowsAsync<RestrictedResourceException>(() => types.DeleteAsync(key, new()));
		}
		// An update may not move a page type to the component base.
		await Assert.ThrowsAsync<InvalidContentBaseTypeException>(() => types.UpdateAsync(new ContentType("article", ContentBaseType.Component), new()));
		// Updating a missing key throws unless AllowCreate is set, in which case the type is
		// created.
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => types.UpdateAsync(new ContentType("missing", Page), new()));
		Assert.Equal("missing", (await types.UpdateAsync(new ContentType("missing", Page), new(AllowCreate: true))).Key);
	}

	[Fact]
	public async Task Types_in_use_are_kept_and_a_property_type_change_is_breaking()
	{
		using var host = new Host();
		var types = host.Get<IContentTypeRepository>();
		await types.CreateAsync(new ContentType("teaser", ContentBaseType.Component), new());
		// article uses teaser through a component property, so both types are in use once an
		// article exists.
		await types.CreateAsync(new ContentType("article", Page) { Properties = { ["teaser"] = new ComponentProperty("teaser"), ["count"] = new IntegerProperty() } }, new());
		var epi = host.Get<EPiServer.IContentRepository>();
		// Creates and publishes an article straight through EPiServer, using the article type's
		// native ID, so the add-on sees the type as holding content.
		var content = epi.GetDefault<IContent>(new EPiServer.Core.ContentReference(1), host.Get<Epi.IContentTypeRepository>().Load("article")!.ID, null);
		content.Name = "First";
		epi.Save(content, EPiServer.DataAccess.SaveAction.Publish);
		var changed = new ContentType("article", Page) { Properties = { ["teaser"] = new ComponentProperty("teaser"), ["count"] = new StringProperty() } };

		// Both a type with content and a type referenced by another type's property refuse
		// deletion.
		await Assert.ThrowsAsync<ConflictingDependencyException>(() => types.DeleteAsync("article", new()));
		await Assert.ThrowsAsync<ConflictingDependencyException>(() => types.DeleteAsync("teaser", new()));
		// Changing count from integer to string on a type with content is breaking. It is refused
		// and the stored property stays an IntegerProperty, until IgnoreDataLossWarnings is given.
		await Assert.ThrowsAsync<BreakingChangesException>(() => types.UpdateAsync(changed, new()));
		Assert.IsType<IntegerProperty>((await types.GetAsync("article"))!.Properties["count"]);
		Assert.IsType<StringProperty>((await types.UpdateAsync(changed, new(IgnoreDataLossWarnings: true))).Properties["count"]);
	}

	[Fact]
	public async Task May_contain_types_map_to_the_availability_of_the_type()
	{
		using var host = new Host();
		var types = host.Get<IContentTypeRepository>();
		await types.CreateAsync(new ContentType("teaser", ContentBaseType.Component), new());
		// Upserts article with AllowCreate and returns the MayContainTypes that were stored.
		async Task<IList<string>> Saved(params string[] mayContain) =>
			(await types.UpdateAsync(new ContentType("article", Page) { MayContainTypes = mayContain }, new(AllowCreate: true))).MayContainTypes;

		// "*" is kept as is and an empty list stays empty. Keys are normalized to their stored
		// form, so "ARTICLE" comes back as "article".
		Assert.Equal(["*"], await Saved("*"));
		Assert.Empty(await Saved());
		Assert.Equal(["article", "teaser"], await Saved("ARTICLE", "teaser"));
		// An unknown key, the link and SystemRoot keys, and "*" mixed with a key are each refused
		// under MayContainTypes.
		foreach (var key in new[] { "missing", "link", "SystemRoot", "*,teaser" })
		{
			var error = await Assert.ThrowsAsync<InvalidModelException>(() => Saved(key.Split(',')));
			Assert.Contains("MayContainTypes", error.Errors.Keys);
		}
		// The refused saves leave the last accepted list in place.
		Assert.Equal(["article", "teaser"], (await types.GetAsync("article"))!.MayContainTypes);
	}

	[Fact]
	public async Task Every_property_comes_back_with_its_group_and_settings_and_loses_those_left_out()
	{
		using var host = new Host();
		var types = host.Get<IContentTypeRepository>();
		// The "content" group must exist before properties can be placed in it.
		await host.Get<IPropertyGroupRepository>().CreateAsync(new PropertyGroup("content"), new());
		await types.CreateAsync(new ContentType("teaser", ContentBaseType.Component), new());
		// Defines one property per definition kind, most with every setting they support, so the
		// JSON comparison covers each setting.
		var article = new ContentType("article", Page)
		{
			MayContainTypes = ["article", "teaser"],
			Properties =
			{
				["title"] = new StringProperty { Format = "shortString", Group = "Information", DisplayName = "Title", Description = "Shown first", Localized = true, Required = true, SortOrder = 3, MinimumLength = 2, MaximumLength = 80, Pattern = "^[A-Z]", Editor = "text", EditorSettings = { ["rows"] = "1" } },
				["body"] = new StringProperty { Format = "html" },
				["summary"] = new StringProperty { Enumeration = Choice<string>("a") },
				["link"] = new UrlProperty(),
				["flag"] = new BooleanProperty(),
				["count"] = new IntegerProperty { Minimum = 1, Maximum = 9, Enumeration = Choice<int>("1") },
				["ratio"] = new FloatProperty { Minimum = 0.5, Maximum = 1.5, Enumeration = Choice<double>("0.5") },
				["date"] = new DateTimeProperty { Minimum = Jan, Maximum = Dec },
				["ref"] = new ContentReferenceProperty { AllowedTypes = ["article"], RestrictedTypes = ["teaser"] },
				["item"] = new ContentProperty { AllowedTypes = ["component"] },
				["image"] = new BinaryProperty { ImageDescriptor = new(100, 50) { Pregenerated = true } },
				["tags"] = new StringListProperty { Format = "json", MinimumItems = 1, MaximumItems = 5, Items = { MinimumLength = 1, MaximumLength = 20, Pattern = "x" } },
				["names"] = new StringListProperty { Items = { Enumeration = Choice<string>("b") } },
				["numbers"] = new IntegerListProperty { MaximumItems = 3, Items = { Minimum = 1, Maximum = 3, Enumeration = Choice<int>("2") } },
				["floats"] = new FloatListProperty { Format = "json", Items = { Minimum = 0.1, Maximum = 0.9, Enumeration = Choice<double>("0.5") } },
				["dates"] = new DateTimeListProperty { Format = "json", Items = { Minimum = Jan, Maximum = Dec } },
				["refs"] = new ContentReferenceListProperty { Format = "json", Items = { AllowedTypes = ["page"] } },
				["area"] = new ContentListProperty { MaximumItems = 4, Items = { AllowedTypes = ["teaser"], RestrictedTypes = ["article"] } },
				["teaser"] = new ComponentProperty("teaser"),
				["teasers"] = new ComponentListProperty("teaser") { MinimumItems = 1 },
				["anchor"] = new ComponentProperty("link"),
				["links"] = new ComponentListProperty("link") { Format = "LinkCollection" },
				["categories"] = new IntegerListProperty { Format = "categorization" },
				["urls"] = new UrlListProperty { MaximumItems = 2 },
			},
		};
		// A property without a group would come back in the default group. Placing these in
		// "content" keeps the given JSON equal to the stored one.
		foreach (var property in article.Properties.Values.Where(p => p.Group == "")) property.Group = "content";
		var options = new ContentSerializer().JsonSerializerOptions;
		// Serializes the properties ordered by key with the add-on's JSON options. Two types then
		// compare equal only when every property and setting match.
		string Json(IContentType type) => System.Text.Json.JsonSerializer.Serialize(type.AsWritable().Properties.OrderBy(p => p.Key), options);
		var given = Json(article);

		var created = await types.CreateAsync(article, new());
		// Changing the source model after CreateAsync must not reach what was stored: created and
		// read still serialize as given.
		article.Properties["title"].EditorSettings["rows"] = "2";
		var read = (await types.GetAsync("article"))!;

		Assert.Equal(given, Json(created));
		Assert.Equal(given, Json(read));
		Assert.Equal(["article", "teaser"], read.MayContainTypes);

		// The update names only four properties and fewer settings. Both the other properties and
		// the omitted settings must be gone afterwards.
		var update = new ContentType("article", Page)
		{
			Properties =
			{
				["title"] = new StringProperty { Format = "shortString", Group = "content", Editor = "text" },
				["summary"] = new StringProperty { Group = "content", EditorSettings = { ["rows"] = "3" } },
				["count"] = new IntegerProperty { Group = "content", Enumeration = Choice<int>("2") },
				["tags"] = new StringListProperty { Group = "content", Format = "json", Items = { Pattern = "y" } },
			},
		};
		given = Json(update);
		Assert.Equal(given, Json(await types.UpdateAsync(update, new())));
		Assert.Equal(given, Json((await types.GetAsync("article"))!));

		// A restricted type that does not exist is reported under the full path of the setting.
		// Neither the update nor a create with the same properties stores anything.
		var invalid = new ContentType("article", Page) { Properties = { ["area"] = new ContentListProperty { Items = { RestrictedTypes = ["missing"] } } } };
		var error = await Assert.ThrowsAsync<InvalidModelException>(() => types.UpdateAsync(invalid, new()));
		Assert.Equal(["Properties[area].Items.RestrictedTypes"], error.Errors.Keys);
		Assert.Equal(given, Json((await types.GetAsync("article"))!));
		await Assert.ThrowsAsync<InvalidModelException>(() => types.CreateAsync(new ContentType("other", Page) { Properties = invalid.Properties }, new()));
		Assert.False(await types.ExistsAsync("other"));
	}

	/// <summary>
	/// Builds enumeration settings with one entry named "Choice". Its value is given as a string
	/// for any T.
	/// </summary>
	private static EnumerationSettings<T> Choice<T>(string value) => new([KeyValuePair.Create("Choice", value)]);
}
