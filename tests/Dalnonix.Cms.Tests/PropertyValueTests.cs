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
	private const string Root = "112694c940494b168560f88ea3264e85";

	private sealed class Site : IDisposable
	{
		public readonly Host Host = new();
		public IContentType Teaser = null!, Link = null!, Article = null!;
		public string Target = "";

		public IContentRepository Items => Host.Get<IContentRepository>();

		public static async Task<Site> Create()
		{
			var site = new Site();
			var types = site.Host.Get<IContentTypeRepository>();
			site.Link = (await types.GetAsync("link"))!;
			site.Teaser = await types.CreateAsync(new ContentType("teaser", ContentBaseType.Component)
			{
				Properties = { ["heading"] = new StringProperty(), ["count"] = new IntegerProperty() },
			}, new());
			site.Article = await types.CreateAsync(new ContentType("article", (ContentBaseType)"page")
			{
				Properties =
				{
					["text"] = new StringProperty(),
					["short"] = new StringProperty { Format = "shortString" },
					["html"] = new StringProperty { Format = "html" },
					["flag"] = new BooleanProperty(),
					["number"] = new IntegerProperty(),
					["ratio"] = new FloatProperty(),
					["date"] = new DateTimeProperty(),
					["url"] = new UrlProperty(),
					["binary"] = new BinaryProperty(),
					["reference"] = new ContentReferenceProperty(),
					["teaser"] = new ComponentProperty("teaser"),
					["content"] = new ContentProperty(),
					["contents"] = new ContentListProperty(),
					["strings"] = new StringListProperty { Format = "json" },
					["integers"] = new IntegerListProperty { Format = "json" },
					["floats"] = new FloatListProperty { Format = "json" },
					["dates"] = new DateTimeListProperty { Format = "json" },
					["references"] = new ContentReferenceListProperty { Format = "json" },
					["categories"] = new IntegerListProperty { Format = "categorization" },
					["link"] = new ComponentProperty("link"),
					["links"] = new ComponentListProperty("link") { Format = "LinkCollection" },
					["one"] = new StringProperty { Format = "selectOne" },
					["many"] = new StringProperty { Format = "selectMany" },
					["teasers"] = new ComponentListProperty("teaser"),
				},
			}, new());
			site.Target = (await site.Items.CreateAsync(new ContentItem(site.Article, Guid.NewGuid().ToString("N"), "en") { Container = Root, DisplayName = "Target" }, new())).Key;
			return site;
		}

		public ContentData Data(IContentType type, params (string Key, object? Value)[] values)
		{
			var data = new ContentData(type);
			foreach (var (key, value) in values) data.Properties[key] = value;
			return data;
		}

		public Task<IContentItem> Save(params (string Key, object? Value)[] values)
		{
			var item = new ContentItem(Article, Guid.NewGuid().ToString("N"), "en") { Container = Root, DisplayName = "Item" };
			foreach (var (key, value) in values) item.Properties[key] = value;
			return Items.CreateAsync(item, new());
		}

		public void Dispose() => Host.Dispose();
	}

	// A read reference has an empty version where the given one has none; the two are the same reference.
	private static string Json(IContentSerializer serializer, IReadOnlyDictionary<string, object?> values)
		=> JsonSerializer.Serialize(new SortedDictionary<string, object?>(values.ToDictionary()), serializer.JsonSerializerOptions)
			.Replace("\"version\":\"\"", "\"version\":null");

	[Fact]
	public async Task A_value_of_each_kind_comes_back_as_it_was_given()
	{
		using var site = await Site.Create();
		site.Host.Get<IVisitorGroupRepository>().Save(new VisitorGroup { Name = "Members" });
		var target = new ContentReference(site.Target);
		var given = new (string, object?)[]
		{
			("text", "Long text"),
			("short", "Short"),
			("html", $"<p><a href=\"{target}\">to target</a><img src=\"/a.png\"></p>"),
			("flag", true),
			("number", 42),
			("ratio", 1.5),
			("date", new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero)),
			("url", new Uri("https://example.com/a?b=1")),
			("binary", new Uri("cms://binary/blobs/image.png")),
			("reference", target),
			("teaser", site.Data(site.Teaser, ("heading", "Hello"), ("count", 3))),
			("content", new ContentComponent { Reference = target, DisplayOption = "wide" }),
			("contents", new List<IContentComponent>
			{
				new ContentComponent { Name = "inline", Content = site.Data(site.Teaser, ("heading", "Inline")) },
				new ContentComponent { Reference = target, SegmentationGroup = "g", Segments = ["Members"] },
			}),
			("strings", new List<string> { "a", "b" }),
			("integers", new List<int> { 1, 2 }),
			("floats", new List<double> { 0.5, 2 }),
			("dates", new List<DateTimeOffset> { new(2024, 1, 2, 3, 4, 5, TimeSpan.Zero) }),
			("references", new List<ContentReference> { target }),
			("categories", new List<int> { 3, 4 }),
			("link", site.Data(site.Link, ("url", new Uri(target.ToString())), ("title", "T"), ("text", "Go"), ("target", "_blank"))),
			("links", new List<IContentData> { site.Data(site.Link, ("url", new Uri("https://example.com/"))), site.Data(site.Link, ("text", "Empty")) }),
			("one", "a"),
			("many", "a,b"),
			("teasers", new List<IContentData> { site.Data(site.Teaser, ("heading", "One")), site.Data(site.Teaser, ("count", 2)) }),
		};

		var created = await site.Save(given);
		var read = (await site.Items.GetAsync(new ContentReference(created.Key), new()))!;

		var serializer = site.Host.Get<IContentSerializer>();
		Assert.Equal(Json(serializer, given.ToDictionary(x => x.Item1, x => x.Item2)), Json(serializer, read.Properties));
	}

	[Fact]
	public async Task Json_of_an_item_reads_back_with_values_typed_from_its_content_type()
	{
		using var site = await Site.Create();
		var target = new ContentReference(site.Target);
		var created = await site.Save(("text", "t"), ("number", 1), ("date", DateTimeOffset.UnixEpoch), ("url", new Uri("https://example.com/")),
			("reference", target), ("teaser", site.Data(site.Teaser, ("count", 3))), ("content", new ContentComponent { Reference = target }),
			("contents", new List<IContentComponent> { new ContentComponent { Reference = target } }), ("dates", new List<DateTimeOffset> { DateTimeOffset.UnixEpoch }),
			("links", new List<IContentData> { site.Data(site.Link, ("url", new Uri("https://example.com/"))) }), ("categories", new List<int> { 1 }));
		var serializer = site.Host.Get<IContentSerializer>();

		var read = serializer.Deserialize<ContentItem>(serializer.Serialize(created))!;
		foreach (var (k, v) in read.Properties) Console.WriteLine($"{k}: {v?.GetType()}");
		var copy = new ContentItem(site.Article, Guid.NewGuid().ToString("N"), "en") { Container = Root, DisplayName = "Copy", Properties = read.Properties };
		var again = await site.Items.CreateAsync(copy, new());
		Assert.Equal(Json(serializer, created.Properties), Json(serializer, again.Properties));
		Assert.Equal("article", (await site.Host.Get<IContentTypeResolver>().ResolveFromContentAsync(created.Key, new()))?.Key);
	}
}
