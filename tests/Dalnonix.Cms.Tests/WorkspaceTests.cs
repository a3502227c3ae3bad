/*
 * Tests the workspace repository and the workspace item repository through a Host. Workspace keys
 * compare without regard to case, and an update whose LastModified is older than the stored one is
 * refused as outdated. Workspace items are keyed by a versioned content reference and may belong
 * to only one workspace. TwoVersions builds those references from a page type with "en" and "sv"
 * versions. List results are paged by PageIndex and PageSize, and TotalItemCount counts every
 * entry.
 */
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Tests;

public class WorkspaceTests
{
	[Fact]
	public async Task Workspaces_are_created_listed_got_updated_and_deleted()
	{
		using var host = new Host();
		var workspaces = host.Get<IWorkspaceRepository>();

		var created = await workspaces.CreateAsync(new Workspace("spring") { DisplayName = "Spring", Source = "api" }, new());
		await workspaces.CreateAsync(new Workspace("autumn"), new());
		Assert.Equal(("spring", "Spring", "api"), (created.Key, created.DisplayName, created.Source));
		// Creating sets LastModified instead of leaving the default value.
		Assert.NotEqual(DateTimeOffset.MinValue, created.LastModified);

		// With a page size of 1, page index 1 holds only "autumn", while TotalItemCount still
		// counts both workspaces.
		var page = await workspaces.ListAsync(new ListWorkspaceOptions { PageIndex = 1, PageSize = 1 });
		Assert.Equal("autumn", Assert.Single(page).Key);
		Assert.Equal(2, page.TotalItemCount);

		// The key is given in upper case and LastModified matches the stored value, so the update
		// applies; the stored lower-case key and Created time are kept.
		var update = new Workspace("SPRING") { DisplayName = "Spring sale", LastModified = created.LastModified };
		var updated = await workspaces.UpdateAsync(update, new());
		Assert.Equal(("spring", "Spring sale", created.Created), (updated.Key, updated.DisplayName, updated.Created));
		Assert.Equal("Spring sale", (await workspaces.GetAsync("spring", new()))!.DisplayName);

		Assert.Equal("spring", (await workspaces.DeleteAsync("spring", new()))!.Key);
		Assert.Null(await workspaces.GetAsync("spring", new()));
		// Deleting a workspace that is no longer there returns null rather than throwing.
		Assert.Null(await workspaces.DeleteAsync("spring", new()));
	}

	[Fact]
	public async Task Workspace_items_are_created_listed_got_updated_and_deleted()
	{
		using var host = new Host();
		var (first, second) = await TwoVersions(host);
		await host.Get<IWorkspaceRepository>().CreateAsync(new Workspace("spring"), new());
		var items = host.Get<IWorkspaceItemRepository>();

		var created = await items.CreateAsync("spring", new WorkspaceItem(first, "news"), new());
		// A null category is allowed.
		await items.CreateAsync("spring", new WorkspaceItem(second, null), new());
		Assert.Equal((first, "news"), (created.Reference, created.Category));

		// Page index 1 with a page size of 1 holds only the second item, while the total counts
		// both.
		var page = await items.ListAsync("spring", new ListWorkspaceItemOptions { PageIndex = 1, PageSize = 1 });
		Assert.Equal(second, Assert.Single(page).Reference);
		Assert.Equal(2, page.TotalItemCount);

		// The update replaces the category of the item with the same reference.
		var updated = await items.UpdateAsync("spring", new WorkspaceItem(first, "sale"), new());
		Assert.Equal((first, "sale"), (updated.Reference, updated.Category));
		Assert.Equal("sale", (await items.GetAsync("spring", first, new()))!.Category);

		Assert.Equal(first, (await items.DeleteAsync("spring", first, new()))!.Reference);
		Assert.Null(await items.GetAsync("spring", first, new()));
		Assert.Equal(1, (await items.ListAsync("spring", new())).TotalItemCount);
	}

	[Fact]
	public async Task Updates_are_checked_against_the_stored_workspace()
	{
		using var host = new Host();
		var workspaces = host.Get<IWorkspaceRepository>();
		var stored = await workspaces.CreateAsync(new Workspace("spring"), new());

		// Keys clash regardless of case.
		await Assert.ThrowsAsync<ConflictingResourceException>(() => workspaces.CreateAsync(new Workspace("Spring"), new()));
		var stale = new Workspace("spring") { DisplayName = "Stale", LastModified = stored.LastModified.AddMinutes(-1) };
		// A LastModified one minute before the stored one is outdated even with AllowCreate, and
		// the stored DisplayName stays empty.
		await Assert.ThrowsAsync<OutdatedResourceException>(() => workspaces.UpdateAsync(stale, new() { AllowCreate = true }));
		Assert.Equal("", (await workspaces.GetAsync("spring", new()))!.DisplayName);

		// Without AllowCreate, an unknown key is not found.
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => workspaces.UpdateAsync(new Workspace("summer"), new()));
		var expected = new Workspace("summer") { LastModified = stored.LastModified };
		// Even with AllowCreate, an unknown key given a LastModified fails as not found and
		// nothing is created; the update below, with no LastModified set, creates it.
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => workspaces.UpdateAsync(expected, new() { AllowCreate = true }));
		Assert.Null(await workspaces.GetAsync("summer", new()));

		var created = await workspaces.UpdateAsync(new Workspace("summer") { DisplayName = "Summer" }, new() { AllowCreate = true });
		Assert.Equal("Summer", (await workspaces.GetAsync(created.Key, new()))!.DisplayName);
	}

	[Fact]
	public async Task An_item_belongs_to_one_workspace_and_names_a_version()
	{
		using var host = new Host();
		var (first, second) = await TwoVersions(host);
		var workspaces = host.Get<IWorkspaceRepository>();
		await workspaces.CreateAsync(new Workspace("spring"), new());
		await workspaces.CreateAsync(new Workspace("autumn"), new());
		var items = host.Get<IWorkspaceItemRepository>();

		await items.CreateAsync("spring", new WorkspaceItem(first, null), new());
		// The same version may not join a second workspace, either by create or by update with
		// AllowCreate, and that workspace sees nothing for get or delete.
		await Assert.ThrowsAsync<ConflictingResourceException>(() => items.CreateAsync("autumn", new WorkspaceItem(first, null), new()));
		await Assert.ThrowsAsync<ConflictingResourceException>(() => items.UpdateAsync("autumn", new WorkspaceItem(first, "x"), new() { AllowCreate = true }));
		Assert.Null(await items.GetAsync("autumn", first, new()));
		Assert.Null(await items.DeleteAsync("autumn", first, new()));
		Assert.NotNull(await items.GetAsync("spring", first, new()));

		// Without AllowCreate, updating an item that is not in the workspace is not found; with
		// it, the item is added.
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => items.UpdateAsync("autumn", new WorkspaceItem(second, "x"), new()));
		var added = await items.UpdateAsync("autumn", new WorkspaceItem(second, "x"), new() { AllowCreate = true });
		Assert.Equal((second, "x"), (added.Reference, added.Category));
		await items.DeleteAsync("autumn", second, new());
		// A reference with its locale cleared comes back with "sv", the locale of that version,
		// both on create and on update with AllowCreate.
		Assert.Equal("sv", (await items.CreateAsync("autumn", new WorkspaceItem(second with { Locale = null }, null), new())).Reference.Locale);
		await items.DeleteAsync("autumn", second, new());
		Assert.Equal("sv", (await items.UpdateAsync("autumn", new WorkspaceItem(second with { Locale = null }, "y"), new() { AllowCreate = true })).Reference.Locale);

		// A reference without a version is refused on create, update and delete alike.
		var unversioned = new WorkspaceItem(first with { Version = null }, null);
		await Assert.ThrowsAsync<InvalidModelException>(() => items.CreateAsync("spring", unversioned, new()));
		await Assert.ThrowsAsync<InvalidModelException>(() => items.UpdateAsync("spring", unversioned, new()));
		await Assert.ThrowsAsync<InvalidModelException>(() => items.DeleteAsync("spring", unversioned.Reference, new()));
	}

	/// <summary>
	/// Creates a page type with localization and versioning, saves an "en" item and an "sv" version
	/// of it, and returns references to both carrying their locale and version.
	/// </summary>
	private static async Task<(ContentReference, ContentReference)> TwoVersions(Host host)
	{
		var type = await host.Get<IContentTypeRepository>().CreateAsync(new ContentType("article", (ContentBaseType)"page")
		{
			Features = [ContentTypeFeature.Localization, ContentTypeFeature.Versioning],
		}, new());
		var contents = host.Get<IContentRepository>();
		var item = await contents.CreateAsync(new ContentItem(type, Guid.NewGuid().ToString("N"), "en") { DisplayName = "Hello", Container = "112694c940494b168560f88ea3264e85" }, new());
		var version = await contents.CreateVersionAsync(new ContentItem(type, item.Key, "sv") { DisplayName = "Hej" }, new());
		return (new(item.Key, "en", item.Version), new(version.Key, "sv", version.Version));
	}
}
