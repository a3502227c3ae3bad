/*
 * Exercises IPackageHandler on fresh Hosts. It covers manifests of property groups and content
 * types exported from one host and imported into another, and EpiserverData packages that bring
 * types, groups and content. Failures inside an import are collected per item in the Errors,
 * Warnings and Outcomes of ImportPackageResult, while an unreadable stream or an unsupported
 * package type throws InvalidModelException. Manifest import writes referenced types before the
 * types that use them. Data content lands under the global asset root unless a Container is given.
 */
using System.Text;
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Tests;

public class PackageTests
{
	private const string GlobalAssets = "43f936c99b234ea397b261c538ad07c9";
	/// <summary>
	/// The guid of the Teasers item in "N" form, used to read the imported Hello item back.
	/// </summary>
	private const string HelloKey = "5d6e0ef2b0a84d3a9d43f2b1a3c4e5f6";

	private static ContentType Type(string key, string baseType = "page") => new(key, (ContentBaseType)baseType) { DisplayName = key };

	/// <summary>
	/// Swaps every single quote for a double quote so JSON can be written inline. As a result, no
	/// value in these packages may contain an apostrophe.
	/// </summary>
	private static MemoryStream Json(string json) => new(Encoding.UTF8.GetBytes(json.Replace('\'', '"')));

	private static Task<ImportPackageResult> ImportData(Host host, string json, ImportPackageOptions? options = null) =>
		host.Get<IPackageHandler>().ImportAsync(Json(json), PackageType.EpiserverData, options ?? new ImportPackageOptions());

	/// <summary>
	/// Returns the display names, taken from each item's first locale, of the items listed under a
	/// container.
	/// </summary>
	private static async Task<string[]> NamesUnder(Host host, string key) =>
		(await host.Get<IContentRepository>().ListItemsAsync(key, new ListItemsOptions())).Select(x => x.Locales.Values.First().DisplayName).ToArray();

	/// <summary>
	/// Contains one group, a Block-based type with a localized LongString in group seo and a
	/// Number, and one content item. The item's 'colour' value has no matching property and becomes
	/// a warning.
	/// </summary>
	private const string Teasers = """
		{ 'propertyGroups': [ { 'name': 'seo', 'displayName': 'SEO', 'sortIndex': 30 } ],
		  'contentTypes': [ { 'name': 'teaser', 'base': 'Block', 'properties': [
		      { 'name': 'heading', 'type': 'LongString', 'languageSpecific': true, 'group': 'seo' },
		      { 'name': 'size', 'type': 'Number' } ] } ],
		  'content': [ { 'guid': '5d6e0ef2-b0a8-4d3a-9d43-f2b1a3c4e5f6', 'type': 'teaser', 'name': 'Hello', 'language': 'en',
		                 'properties': { 'heading': 'Hi', 'size': 3, 'colour': 'red' } } ] }
		""";

	[Fact]
	public async Task A_manifest_exported_from_one_host_imports_into_a_fresh_one()
	{
		using var hostA = new Host();
		await hostA.Get<IPropertyGroupRepository>().CreateAsync(new PropertyGroup("seo") { DisplayName = "SEO", SortOrder = 30 }, new());
		var teaser = Type("teaser", "component");
		teaser.Properties["heading"] = new StringProperty { Group = "seo", Localized = true };
		var article = Type("article");
		article.Properties["teaser"] = new ComponentProperty("teaser");
		// teaser is created first because article's component property refers to it.
		await hostA.Get<IContentTypeRepository>().CreateAsync(teaser, new());
		await hostA.Get<IContentTypeRepository>().CreateAsync(article, new());

		using var stream = new MemoryStream();
		await hostA.Get<IPackageHandler>().ExportAsync(stream, PackageType.Manifest, new ExportPackageOptions());
		// Rewinds so the import reads the export from its start.
		stream.Position = 0;
		using var hostB = new Host();
		var result = await hostB.Get<IPackageHandler>().ImportAsync(stream, PackageType.Manifest, new ImportPackageOptions());

		Assert.Empty(result.Errors);
		// Manifest outcomes count the items per section, in singular or plural wording.
		Assert.Equal(["Successfully imported 1 property group.", "Successfully imported 2 content types."], result.Outcomes.Select(x => x.Message));
		var group = await hostB.Get<IPropertyGroupRepository>().GetAsync("seo", GetPropertyGroupOptions.Default);
		Assert.Equal(("SEO", 30), (group!.DisplayName, group.SortOrder));
		// The component property still points at teaser, and the heading keeps its group and
		// localization.
		Assert.Equal("teaser", Assert.IsType<ComponentProperty>((await hostB.Get<IContentTypeRepository>().GetAsync("article"))!.Properties["teaser"]).ContentType);
		var heading = (await hostB.Get<IContentTypeRepository>().GetAsync("teaser"))!.Properties["heading"];
		Assert.Equal(("seo", true), (heading.Group, heading.Localized));
	}

	[Fact]
	public async Task A_data_package_imports_under_the_global_asset_root()
	{
		using var host = new Host();

		var result = await ImportData(host, Teasers);

		Assert.Empty(result.Errors);
		// The extra value is a warning, not an error. Data outcomes use different wording and
		// order (types, groups, content) from manifest outcomes.
		Assert.Equal("The content 'Hello' has no property 'colour'; its value was skipped.", Assert.Single(result.Warnings).Message);
		Assert.Equal(["Successfully import 1 content type(s).", "Successfully import 1 property group(s).", "Successfully import 1 content(s)."],
			result.Outcomes.Select(x => x.Message));
		Assert.Contains("Hello", await NamesUnder(host, GlobalAssets));
		var heading = (await host.Get<IContentTypeRepository>().GetAsync("teaser"))!.Properties["heading"];
		// 'languageSpecific' maps to Localized and 'group' to the property group.
		Assert.Equal(("seo", true), (heading.Group, heading.Localized));
	}

	[Fact]
	public async Task Manifest_import_reports_errors_per_item_and_writes_referenced_types_first()
	{
		using var hostA = new Host();
		using var stream = new MemoryStream();
		// IncludeReadOnly adds the built-in groups and types, which a fresh host already has.
		// Importing them therefore fails item by item and nothing succeeds.
		await hostA.Get<IPackageHandler>().ExportAsync(stream, PackageType.Manifest, new ExportPackageOptions { IncludeReadOnly = true });
		stream.Position = 0;
		using var host = new Host();
		var packages = host.Get<IPackageHandler>();

		var result = await packages.ImportAsync(stream, PackageType.Manifest, new ImportPackageOptions());

		Assert.Equal(["Information", "Settings", "SystemFolder", "link"], result.Errors.Select(x => x.Key));
		Assert.Empty(result.Outcomes);

		var article = Type("article");
		article.Properties["teaser"] = new ComponentProperty("teaser");
		article.Properties["title"] = new StringProperty { Format = "nope" };
		var page = Type("page2");
		page.MayContainTypes = ["news", "teaser"];
		// page2 is listed before news and teaser, which it may contain, yet all three valid types
		// are written, so referenced types go first. article's bad Format fails only article,
		// which is filed under contentTypes with its key.
		var manifest = new Manifest { PropertyGroups = [new PropertyGroup("seo")], ContentTypes = [page, article, Type("news"), Type("teaser", "component")] };
		result = await packages.ImportManifestAsync(manifest, new ImportPackageOptions());

		Assert.Equal(("contentTypes", "article"), (Assert.Single(result.Errors).Section, result.Errors[0].Key));
		Assert.Equal(["Successfully imported 1 property group.", "Successfully imported 3 content types."], result.Outcomes.Select(x => x.Message));
		Assert.False(await host.Get<IContentTypeRepository>().ExistsAsync("article"));
		Assert.True(await host.Get<IContentTypeRepository>().ExistsAsync("page2"));

		var needy = Type("needy");
		needy.MayContainTypes = ["gone"];
		// A dependency that cannot be resolved fails the whole contentTypes section with a null
		// key, so even the valid orphan is not written.
		result = await packages.ImportManifestAsync(new Manifest { ContentTypes = [Type("orphan", "component"), needy] }, new ImportPackageOptions());
		Assert.Equal(("contentTypes", null), (Assert.Single(result.Errors).Section, result.Errors[0].Key));
		Assert.False(await host.Get<IContentTypeRepository>().ExistsAsync("orphan"));
	}

	[Fact]
	public async Task Manifest_export_and_unreadable_or_unknown_packages()
	{
		using var host = new Host();
		var packages = host.Get<IPackageHandler>();
		await host.Get<IPropertyGroupRepository>().CreateAsync(new PropertyGroup("seo"), new());

		// Without IncludeReadOnly the built-in groups are left out.
		Assert.Equal(["seo"], (await packages.ExportManifestAsync(new ExportPackageOptions())).PropertyGroups.Select(x => x.Key));
		var all = await packages.ExportManifestAsync(new ExportPackageOptions { IncludeReadOnly = true });
		Assert.Equal(["Information", "Settings", "seo"], all.PropertyGroups.Select(x => x.Key).Order(StringComparer.Ordinal));
		Assert.Contains(all.ContentTypes, x => x.Source == "system");
		foreach (var indented in new[] { false, true })
		{
			using var stream = new MemoryStream();
			await packages.ExportAsync(stream, PackageType.Manifest, new ExportPackageOptions { FormatOutput = indented });
			// FormatOutput indents the JSON, so a top-level property appears after a newline and
			// two spaces.
			Assert.Equal(indented, Encoding.UTF8.GetString(stream.ToArray()).Contains("\n  \"propertyGroups\""));
		}

		// A manifest that cannot be read throws with an error under "stream". Exporting a data
		// package throws under "packageType", and importing an unknown package type returns the
		// shared Empty result.
		var unreadable = await Assert.ThrowsAsync<InvalidModelException>(
			() => packages.ImportAsync(Json("{ 'contentTypes': 3 }"), PackageType.Manifest, new ImportPackageOptions()));
		Assert.True(unreadable.Errors.ContainsKey("stream"));
		var unknown = await Assert.ThrowsAsync<InvalidModelException>(
			() => packages.ExportAsync(new MemoryStream(), PackageType.EpiserverData, new ExportPackageOptions()));
		Assert.True(unknown.Errors.ContainsKey("packageType"));
		Assert.Same(ImportPackageResult.Empty, await packages.ImportAsync(Json("{}"), (PackageType)"zip", new ImportPackageOptions()));
	}

	[Fact]
	public async Task Data_package_errors_are_in_the_result()
	{
		using var host = new Host();
		// A Container key that does not exist is reported in the result, and nothing is imported
		// anywhere.
		var missing = await ImportData(host, Teasers, new ImportPackageOptions { Container = Guid.NewGuid().ToString("N") });
		Assert.Equal("Container", Assert.Single(missing.Errors).Key);
		Assert.Empty(await NamesUnder(host, GlobalAssets));

		// Teasers is imported first so that the next package changes an existing teaser.
		await ImportData(host, Teasers);
		// Each content entry trips a different check, except the folder and its child, which are
		// the two items imported. 'Child' is placed under 'Folder' by its parent guid.
		var result = await ImportData(host, """
			{ 'contentTypes': [ { 'name': 'teaser', 'base': 'Block', 'properties': [ { 'name': 'size', 'type': 'LongString' } ] },
			                    { 'name': 'odd', 'properties': [ { 'name': 'x', 'type': 'Nope' } ] } ],
			  'content': [ { 'type': 'gone', 'name': 'A' }, { 'type': 'teaser', 'name': 'B', 'language': 'en', 'properties': { 'size': 'big' } },
			               { 'guid': '11111111-1111-1111-1111-111111111111', 'type': 'SystemFolder', 'name': 'Folder' },
			               { 'parent': '11111111-1111-1111-1111-111111111111', 'type': 'teaser', 'name': 'Child', 'language': 'en' },
			               { 'parent': '11111111-1111-1111-1111-111111111111', 'type': 'teaser', 'name': 'Mute' },
			               { 'parent': '22222222-2222-2222-2222-222222222222', 'type': 'teaser', 'name': 'Lost' } ] }
			""");

		// Only the breaking change to teaser is filed under contentTypes. size was declared as
		// Number, so 'big' fails as an Int32 value.
		Assert.Equal(
		[
			("contentTypes", "The changes in the importing package are considered breaking and could potentially result in data loss. Use the 'ignoreDataLossWarnings' option to apply the changes anyway."),
			("", "The property type 'Nope' of 'odd.x' does not exist."),
			("", "The content type 'gone' does not exist."),
			("", "The value of 'size' cannot be imported as Int32."),
			("", "The content 'Mute' has no language."),
			("", "The parent '22222222-2222-2222-2222-222222222222' is not in the package."),
		], result.Errors.Select(x => (x.Section, x.Message)));
		Assert.Equal("Successfully import 2 content(s).", result.Outcomes[2].Message);
		Assert.Equal(["Hello", "Folder"], await NamesUnder(host, GlobalAssets));
		var folder = (await host.Get<IContentRepository>().ListItemsAsync(GlobalAssets, new ListItemsOptions())).Last();
		// Importing into the folder by its key places a second Hello beside Child instead of under
		// the global asset root.
		await ImportData(host, Teasers, new ImportPackageOptions { Container = folder.Key });
		Assert.Equal(["Child", "Hello"], await NamesUnder(host, folder.Key));

		// The same breaking change goes through once IgnoreDataLossWarnings is set.
		result = await ImportData(host, "{ 'contentTypes': [ { 'name': 'teaser', 'properties': [ { 'name': 'size', 'type': 'LongString' } ] } ] }",
			new ImportPackageOptions { IgnoreDataLossWarnings = true });
		Assert.Empty(result.Errors);
	}

	[Fact]
	public async Task Data_package_keeps_identity_names_and_locale_as_asked()
	{
		using var host = new Host();
		var overwrite = new ImportPackageOptions { OverwriteExistingContentItems = true };
		// Overwrite with the same guid updates Hello in place: 'Hey' replaces 'Hi' in en, and
		// Locale sv adds an sv version. The last import, without overwrite, creates a second item
		// whose name is made unique as "Hello (2)".
		await ImportData(host, Teasers, overwrite);
		await ImportData(host, Teasers.Replace("'Hi'", "'Hey'"), overwrite);
		await ImportData(host, Teasers.Replace("'Hi'", "'Hej'"), overwrite with { Locale = "sv" });
		await ImportData(host, Teasers);

		Assert.Equal(["Hello", "Hello (2)"], await NamesUnder(host, GlobalAssets));
		var content = host.Get<IContentRepository>();
		Assert.Equal("Hey", (await content.GetAsync(new(HelloKey, "en"), new()))!.Properties["heading"]);
		Assert.Equal("Hej", (await content.GetAsync(new(HelloKey, "sv"), new()))!.Properties["heading"]);
	}
}
