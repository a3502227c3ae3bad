/*
 * Checks the property format repository reached through a Host, both listing all formats and
 * looking one up by a key that ignores case. Formats marked deleted come back only when the
 * options allow deleted ones. A component content type created in the test never shows up as a
 * format, either in the list or by key.
 */
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Tests;

public class PropertyFormatTests
{
	[Fact]
	public async Task Formats_are_listed_with_json_last_and_found_by_key()
	{
		using var host = new Host();
		var formats = host.Get<IPropertyFormatRepository>();

		var page = await formats.ListAsync(new ListPropertyFormatOptions());

		// With default options the list ends with "json".
		Assert.Equal("json", page.Items.Last().Key);
		Assert.Contains(page.Items, f => f.Key == "selectMany" && f.DataType == PropertyDataType.String);
		Assert.Equal("html", (await formats.GetAsync("HTML", new()))!.Key);
	}

	[Fact]
	public async Task Deleted_formats_are_found_only_when_allowed_and_block_types_are_no_formats()
	{
		using var host = new Host();
		await host.Get<IContentTypeRepository>().CreateAsync(new ContentType("teaser", ContentBaseType.Component), new());
		var formats = host.Get<IPropertyFormatRepository>();

		var keys = (await formats.ListAsync(new ListPropertyFormatOptions())).Items.Select(f => f.Key).ToList();

		Assert.DoesNotContain("PageType", keys);
		Assert.DoesNotContain("teaser", keys);
		Assert.Null(await formats.GetAsync("PageType", new()));
		// The key hidden by default comes back with IsDeleted set once AllowDeleted is on.
		Assert.True((await formats.GetAsync("PageType", new() { AllowDeleted = true }))!.IsDeleted);
		Assert.Null(await formats.GetAsync("teaser", new() { AllowDeleted = true }));
	}
}
