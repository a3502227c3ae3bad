/*
 * Saves property values of every supported kind through the content repository and checks how they
 * are stored, converted, read back and validated. Site sets up a Host with a "teaser" component
 * type, the existing "link" type and an "article" page type that has one property per value kind
 * and format. It also saves a first article, whose key is used as Target for references. Values
 * are compared as key-sorted JSON. Validation failures are asserted by the sorted keys of
 * InvalidModelException.Errors, such as "properties.text", with an index or nested name when the
 * fault is inside a list or component.
 */
using System.Text.Json;
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using EPiServer.Personalization.VisitorGroups;

namespace Dalnonix.Cms.Tests;

public class PropertyValueTests
{
	/// <summary>
	/// Container key given to every article saved through Site.
	/// </summary>
	private const string Root = "112694c940494b168560f88ea3264e85";

	/// <summary>
	/// A fresh GUID in the 32-digit "N" form without hyphens, used for item keys and for references
	/// that point at no stored item.
	/// </summary>
	private static string NewKey() => Guid.NewGuid().ToString("N");

	/// <summary>
	/// Owns one Host and the content types the tests use; since each test creates its own Site,
	/// each test gets its own Host, and disposing the Site disposes it.
	/// </summary>
	private sealed class Site : IDisposable
	{
		public readonly Host Host = new();
		/// <summary>
		/// Filled in by Create and left null until then.
		/// </summary>
		public IContentType Teaser = null!, Link = null!, Article = null!;
		/// <summary>
		/// Key of the empty article saved by Create; references, html links and link components
		/// point at it so that they resolve to stored content.
		/// </summary>
		public string Target = "";

		public IContentRepository Items => Host.Get<IContentRepository>();

		/// <summary>
		/// Order matters: "teaser" must exist before "article", whose "teaser" and "teasers"
		/// properties name it, and Target can be saved only once "article" exists.
		/// </summary>
		public static async Task<Site> Create()
		{
			var site = new Site();
			var types = site.Host.Get<IContentTypeRepository>();
			site.Link = (await types.GetAsync("link"))!;
			site.Teaser = await types.CreateAsync(new ContentType("teaser", ContentBaseType.Component)
			{
				Properties = { ["heading"] = new StringProperty { Localized = true }, ["count"] = new IntegerProperty() },
			}, new());
			// One property per value kind; several set Format to pick a specific stored form, such
			// as "json" for the lists, "html", "categorization", "LinkCollection", "selectOne" and
			// "selectMany".
			site.Article = await types.CreateAsync(new ContentType("article", (ContentBaseType)"page")
			{
				Properties =
				{
					["text"] = new StringProperty(), ["short"] = new StringProperty { Format = "shortString" }, ["html"] = new StringProperty { Format = "html" },
					["flag"] = new BooleanProperty(), ["number"] = new IntegerProperty(), ["ratio"] = new FloatProperty(),
					["date"] = new DateTimeProperty(), ["url"] = new UrlProperty(), ["binary"] = new BinaryProperty(),
					["reference"] = new ContentReferenceProperty(), ["teaser"] = new ComponentProperty("teaser"), ["content"] = new ContentProperty(),
					["contents"] = new ContentListProperty(), ["strings"] = new StringListProperty { Format = "json" }, ["integers"] = new IntegerListProperty { Format = "json" },
					["floats"] = new FloatListProperty { Format = "json" }, ["dates"] = new DateTimeListProperty { Format = "json" }, ["references"] = new ContentReferenceListProperty { Format = "json" },
					["categories"] = new IntegerListProperty { Format = "categorization" }, ["link"] = new ComponentProperty("link"), ["links"] = new ComponentListProperty("link") { Format = "LinkCollection" },
					["one"] = new StringProperty { Format = "selectOne" }, ["many"] = new StringProperty { Format = "selectMany" }, ["teasers"] = new ComponentListProperty("teaser"),
				},
			}, new());
			// Saves an article with no values so that later references have real content to point
			// at.
			site.Target = (await site.Save()).Key;
			return site;
		}

		/// <summary>
		/// Returns one value for each article property, keyed by property name. It first saves the
		/// visitor group "Members", which the segmented component below names in Segments. The html
		/// value and the "link" component's url both point at Target.
		/// </summary>
		public (string Key, object? Value)[] EveryKind()
		{
			Host.Get<IVisitorGroupRepository>().Save(new VisitorGroup { Name = "Members" });
			var target = new ContentReference(Target);
			return
			[
				("text", "Long text"), ("short", "Short"), ("html", $"<p><a href=\"{target}\">to target</a><img src=\"/a.png\"></p>"),
				("flag", true), ("number", 42), ("ratio", 1.5), ("date", new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero)),
				("url", new Uri("https://example.com/a?b=1")), ("binary", new Uri("cms://binary/blobs/image.png")), ("reference", target),
				("teaser", Data(Teaser, ("heading", "Hello"), ("count", 3))),
				("content", new ContentComponent { Reference = target, DisplayOption = "wide" }),
				("contents", new List<IContentComponent>
				{
					new ContentComponent { Name = "inline", Content = Data(Teaser, ("heading", "Inline")) },
					new ContentComponent { Reference = target, SegmentationGroup = "g", Segments = ["Members"] },
				}),
				("strings", new List<string> { "a", "b" }), ("integers", new List<int> { 1, 2 }), ("floats", new List<double> { 0.5, 2 }),
				("dates", new List<DateTimeOffset> { new(2024, 1, 2, 3, 4, 5, TimeSpan.Zero) }), ("references", new List<ContentReference> { target }),
				("categories", new List<int> { 3, 4 }),
				("link", Data(Link, ("url", new Uri(target.ToString())), ("title", "T"), ("text", "Go"), ("target", "_blank"))),
				("links", new List<IContentData> { Data(Link, ("url", new Uri("https://example.com/"))), Data(Link, ("text", "Empty")) }),
				("one", "a"), ("many", "a,b"),
				("teasers", new List<IContentData> { Data(Teaser, ("heading", "One")), Data(Teaser, ("count", 2)) }),
			];
		}

		/// <summary>
		/// Builds an unsaved component value of the given type; a null value is still set under its
		/// key rather than skipped.
		/// </summary>
		public ContentData Data(IContentType type, params (string Key, object? Value)[] values)
		{
			var data = new ContentData(type);
			foreach (var (key, value) in values) data.Properties[key] = value;
			return data;
		}

		public Task<IContentItem> Save(params (string Key, object? Value)[] values) => SaveWith(new(), values);

		/// <summary>
		/// Each call makes a new article with a fresh key, in locale "en" under Root, and creates
		/// it with the given options, such as SkipValidation.
		/// </summary>
		public Task<IContentItem> SaveWith(CreateContentOptions options, params (string Key, object? Value)[] values)
		{
			var item = new ContentItem(Article, NewKey(), "en") { Container = Root, DisplayName = "Item" };
			foreach (var (key, value) in values) item.Properties[key] = value;
			return Items.CreateAsync(item, options);
		}

		/// <summary>The values as JSON, by key; a read reference has an empty version where a given one has none.</summary>
		public string Json(IEnumerable<KeyValuePair<string, object?>> values)
			=> JsonSerializer.Serialize(new SortedDictionary<string, object?>(values.ToDictionary()), Host.Get<IContentSerializer>().JsonSerializerOptions)
				.Replace("\"version\":\"\"", "\"version\":null");

		/// <summary>
		/// Reads the raw value of one property from the underlying EPiServer repository in the
		/// master language, so tests can see the stored form rather than the converted one; the key
		/// must parse as a GUID.
		/// </summary>
		public object? Stored(string key, string name) => Host.Get<EPiServer.IContentRepository>()
			.Get<EPiServer.Core.IContent>(Guid.Parse(key), EPiServer.Core.LanguageSelector.MasterLanguage()).Property[name]!.Value;

		public void Dispose() => Host.Dispose();
	}

	/// <summary>
	/// Requires the save to throw InvalidModelException and returns its error keys sorted, so
	/// assertions do not depend on the order in which errors were found.
	/// </summary>
	private static async Task<string[]> Errors(Func<Task> save)
		=> [.. (await Assert.ThrowsAsync<InvalidModelException>(save)).Errors.Keys.Order()];

	[Fact]
	public async Task A_value_of_each_kind_comes_back_as_it_was_given()
	{
		using var site = await Site.Create();
		var given = site.EveryKind();

		var created = await site.Save(given);

		var read = (await site.Items.GetAsync(new ContentReference(created.Key), new()))!;
		// Both sides go through Json, which sorts by key and uses the content serializer's
		// options, so property order and the concrete instance types do not affect the comparison.
		Assert.Equal(site.Json(given.Select(x => KeyValuePair.Create(x.Key, x.Value))), site.Json(read.Properties));
	}

	[Fact]
	public async Task Json_of_an_item_reads_back_with_values_typed_from_its_content_type()
	{
		using var site = await Site.Create();
		var created = await site.Save(site.EveryKind());
		var serializer = site.Host.Get<IContentSerializer>();

		// A serialize and deserialize round trip with no type hints still yields typed values,
		// such as a DateTimeOffset for "date".
		var read = serializer.Deserialize<ContentItem>(serializer.Serialize(created))!;

		Assert.IsType<DateTimeOffset>(read.Properties["date"]);
		var copy = new ContentItem(site.Article, NewKey(), "en") { Container = Root, DisplayName = "Copy", Properties = read.Properties };
		// Saving a copy built from the deserialized values gives the same JSON as the original, so
		// the read values are valid input again.
		Assert.Equal(site.Json(created.Properties), site.Json((await site.Items.CreateAsync(copy, new())).Properties));
		// The resolver finds the content type from the item key alone.
		Assert.Equal("article", (await site.Host.Get<IContentTypeResolver>().ResolveFromContentAsync(created.Key, new()))?.Key);
	}

	[Fact]
	public async Task Links_to_content_in_html_and_urls_are_stored_as_permanent_links_with_the_host_language_parameter()
	{
		using var site = await Site.Create();
		var key = site.Target;
		// Parts that must stay as given: a link on another host carrying the key only in its
		// query, an optcontent link whose key names no stored item, and an optcontent URL inside a
		// title attribute rather than an href or src.
		var rest = $"<a href=\"https://example.com/?key={key}\">b</a><a href=\"optcontent:/?key=other\">c</a><span title=\"optcontent:/?key={key}\">d</span></p>";
		var html = $"<p><a href=\"optcontent:/?key={key}\">a</a><img src='optcontent:/?key={key}&locale=sv'>{rest}";
		var url = new Uri($"optcontent:/?key={key}&locale=sv");

		var created = await site.Save(("html", html), ("url", url));

		// Only the href and src that point at Target become "/link/{key}.aspx?key={key}", and
		// locale becomes lang, so the img gets "&lang=sv" while its single quotes are kept.
		Assert.Equal($"<p><a href=\"/link/{key}.aspx?key={key}\">a</a><img src='/link/{key}.aspx?key={key}&lang=sv'>{rest}", site.Stored(created.Key, "html")!.ToString());
		Assert.Equal($"/link/{key}.aspx?key={key}&lang=sv", site.Stored(created.Key, "url")!.ToString());
		// Reading through the content repository turns the stored links back into the optcontent
		// form, so the values equal those given.
		Assert.Equal((html, url), (created.Properties["html"], created.Properties["url"]));
	}

	[Fact]
	public async Task Inline_components_hold_their_own_values_and_referenced_ones_must_point_at_content()
	{
		using var site = await Site.Create();
		var target = new ContentReference(site.Target);
		var missing = new ContentReference(NewKey());
		var created = await site.Save(("contents", new List<IContentComponent>
		{
			new ContentComponent { Name = "both", Content = site.Data(site.Teaser, ("heading", "Inline")), Reference = target },
			new ContentComponent { Reference = target },
		}));
		var read = (IList<IContentComponent>)created.Properties["contents"]!;
		// A component given both Content and Reference comes back inline only: its name and
		// "teaser" type are kept and its Reference is dropped.
		Assert.Equal(("both", "teaser", null), (read[0].Name, read[0].Content!.ContentType, read[0].Reference));
		Assert.Equal((null, site.Target), (read[1].Content, read[1].Reference!.Key));

		// A single content property refuses a Name on a referenced component, and a reference to a
		// key with no stored item is named by its list index, 1 here.
		Assert.Equal(["properties.content.name", "properties.contents[1].reference"], await Errors(() => site.Save(
			("content", new ContentComponent { Name = "n", Reference = target }),
			("contents", new List<IContentComponent> { read[1], new ContentComponent { Reference = missing } }))));
		// A component whose inline data fails is reported under the property key itself, and an
		// unknown ContentType is named at "contentType" under its index.
		Assert.Equal(["properties.content", "properties.contents[0].contentType"], await Errors(() => site.Save(
			("content", new ContentComponent { Content = site.Data(site.Teaser, ("heading", null)) }),
			("contents", new List<IContentComponent> { new ContentComponent { ContentType = "nope" } }))));

		// With SkipValidation, a missing key is saved and read back unchanged, both in a component
		// and in a plain reference.
		var unresolved = await site.SaveWith(new() { SkipValidation = true }, ("content", new ContentComponent { Reference = missing }), ("reference", missing));
		Assert.Equal(missing.Key, ((IContentComponent)unresolved.Properties["content"]!).Reference!.Key);
		Assert.Equal(missing.Key, ((ContentReference)unresolved.Properties["reference"]!).Key);
	}

	[Fact]
	public async Task Json_lists_convert_each_item_and_name_the_one_that_fails()
	{
		using var site = await Site.Create();
		var created = await site.Save(
			("dates", new List<DateTimeOffset> { new(2024, 1, 1, 2, 0, 0, TimeSpan.FromHours(2)) }),
			("references", new List<ContentReference> { new(Guid.Parse(site.Target).ToString()) }),
			("strings", new List<string>()));

		var date = Assert.Single((IList<DateTimeOffset>)created.Properties["dates"]!);
		// A date given at +02:00 comes back as the same instant in UTC: 02:00 at +2 hours becomes
		// 00:00 with offset zero.
		Assert.Equal((new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero), TimeSpan.Zero), (date, date.Offset));
		// The reference was given in hyphenated GUID form and reads back with Target's key, so
		// both forms name the same item.
		Assert.Equal(site.Target, Assert.Single((IList<ContentReference>)created.Properties["references"]!).Key);
		// An empty list is not kept; the property is absent on read.
		Assert.False(created.Properties.ContainsKey("strings"));

		// Failing items are named by index: the null string at 1, the year-1700 date at 1 and the
		// reference to a missing key at 0. The integer list holding a string is named without an
		// index.
		Assert.Equal(["properties.dates[1]", "properties.integers", "properties.references[0]", "properties.strings[1]"], await Errors(() => site.Save(
			("strings", new List<string?> { "a", null }),
			("integers", new List<object> { 1, "2" }),
			("dates", new List<DateTimeOffset> { DateTimeOffset.UnixEpoch, new(1700, 1, 1, 0, 0, 0, TimeSpan.Zero) }),
			("references", new List<ContentReference> { new(NewKey()) }))));
	}

	[Fact]
	public async Task A_value_of_the_wrong_kind_is_refused_under_its_property_key()
	{
		using var site = await Site.Create();

		// Each wrong kind gives one error under its property key: an int for a float, a DateTime
		// for a date, a key string for a reference, a string for a component, and a single value
		// where a list is expected. Inside components the error names the nested property, and the
		// unknown key "nope" is refused too.
		Assert.Equal(
			["properties.contents", "properties.date", "properties.link.url", "properties.links[0].title", "properties.nope",
				"properties.number", "properties.ratio", "properties.reference", "properties.teaser", "properties.teasers", "properties.text"],
			await Errors(() => site.Save(("text", 5), ("number", "5"), ("ratio", 1), ("date", DateTime.UtcNow), ("reference", site.Target),
				("teaser", "x"), ("teasers", site.Data(site.Teaser, ("count", 1))), ("contents", new ContentComponent()),
				("link", site.Data(site.Link, ("url", "https://example.com/"))), ("links", new List<IContentData> { site.Data(site.Link, ("title", 1)) }), ("nope", 1))));
	}

	[Fact]
	public async Task Another_locale_gets_its_own_localized_values_and_is_refused_a_changed_shared_one()
	{
		using var site = await Site.Create();
		// A localized page type in which "title" and the teaser's "heading" are localized while
		// "code" and "count" are shared.
		var news = await site.Host.Get<IContentTypeRepository>().CreateAsync(new ContentType("news", (ContentBaseType)"page")
		{
			Features = [ContentTypeFeature.Localization],
			Properties = { ["title"] = new StringProperty { Localized = true }, ["code"] = new StringProperty(), ["teaser"] = new ComponentProperty("teaser") },
		}, new());
		var key = NewKey();
		// Builds the same item in a given locale; only the "en" one gets a container, and the "sv"
		// one is passed to CreateVersionAsync.
		ContentItem Item(string locale, string title, string code, int count) => new(news, key, locale)
		{
			DisplayName = title,
			Container = locale == "en" ? Root : null,
			Properties = { ["title"] = title, ["code"] = code, ["teaser"] = site.Data(site.Teaser, ("heading", title), ("count", count)) },
		};
		await site.Items.CreateAsync(Item("en", "Hello", "C1", 1), new());

		var sv = await site.Items.CreateVersionAsync(Item("sv", "Hej", "C1", 1), new());

		Assert.Equal(("Hej", "C1", "Hej"), (sv.Properties["title"], sv.Properties["code"], ((IContentData)sv.Properties["teaser"]!).Properties["heading"]));
		var master = (await site.Items.GetAsync(new ContentReference(key, "en"), new()))!;
		// The sv version keeps its own title and heading while the master keeps "Hello".
		Assert.Equal(("Hello", "Hello"), (master.Properties["title"], ((IContentData)master.Properties["teaser"]!).Properties["heading"]));
		// Changing shared values from the sv locale is refused for both the shared "code" and the
		// shared "count" inside the component, while the changed localized title raises no error.
		Assert.Equal(["properties.code", "properties.teaser.count"], await Errors(() => site.Items.CreateVersionAsync(Item("sv", "Hej", "C2", 2), new())));
	}
}
