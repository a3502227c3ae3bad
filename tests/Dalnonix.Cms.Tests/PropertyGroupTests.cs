/*
 * Exercises the property group repository through a Host: a full create, update, read and delete
 * cycle, then listing filtered by source, then the guards on key clashes, system groups and
 * missing keys. Keys compare without regard to case. A group created here reports an empty Source,
 * while "Information" and "Settings" report "system".
 */
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Tests;

public class PropertyGroupTests
{
	[Fact]
	public async Task Property_group_is_created_read_updated_and_deleted()
	{
		using var host = new Host();
		var groups = host.Get<IPropertyGroupRepository>();

		await groups.CreateAsync(new PropertyGroup("content") { DisplayName = "Content", SortOrder = 30 }, new());
		var updated = await groups.UpdateAsync(new PropertyGroup("content") { DisplayName = "Body", SortOrder = 5 }, new());

		Assert.True(await groups.ExistsAsync("CONTENT"));
		Assert.Equal(("Body", 5, ""), (updated.DisplayName, updated.SortOrder, updated.Source));
		Assert.Equal("Body", (await groups.GetAsync("content", new()))!.DisplayName);
		Assert.Equal("content", (await groups.DeleteAsync("content", new()))!.Key);
		Assert.False(await groups.ExistsAsync("content"));
	}

	[Fact]
	public async Task Sources_filter_the_list_and_taken_keys_and_system_groups_are_guarded()
	{
		using var host = new Host();
		var groups = host.Get<IPropertyGroupRepository>();
		// With AllowCreate, UpdateAsync adds the group when its key is not stored, so the list
		// below holds it next to the two system groups.
		await groups.UpdateAsync(new PropertyGroup("content"), new() { AllowCreate = true });
		async Task<string> Keys(params string[] sources) =>
			string.Join(",", (await groups.ListAsync(new() { Sources = sources })).Select(g => $"{g.Key}:{g.Source}"));

		// With no sources the list holds every group. "Default" picks only the one with an empty
		// source, the match on "SYSTEM" ignores case, and "*" gives the same result as no filter.
		Assert.Equal("content:,Information:system,Settings:system", await Keys());
		Assert.Equal("content:", await Keys("Default"));
		Assert.Equal("Information:system,Settings:system", await Keys("SYSTEM"));
		Assert.Equal(await Keys(), await Keys("*"));
		// Creating "information" clashes with the system group "Information" regardless of case,
		// and system groups refuse both update and delete.
		await Assert.ThrowsAsync<ConflictingResourceException>(() => groups.CreateAsync(new PropertyGroup("information"), new()));
		await Assert.ThrowsAsync<RestrictedResourceException>(() => groups.UpdateAsync(new PropertyGroup("Information"), new()));
		await Assert.ThrowsAsync<RestrictedResourceException>(() => groups.DeleteAsync("settings", new()));
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => groups.UpdateAsync(new PropertyGroup("missing"), new()));
	}
}
