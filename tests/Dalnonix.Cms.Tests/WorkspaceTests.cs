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
		Assert.NotEqual(DateTimeOffset.MinValue, created.LastModified);

		var page = await workspaces.ListAsync(new ListWorkspaceOptions { PageIndex = 1, PageSize = 1 });
		Assert.Equal("autumn", Assert.Single(page).Key);
		Assert.Equal(2, page.TotalItemCount);

		var update = new Workspace("SPRING") { DisplayName = "Spring sale", LastModified = created.LastModified };
		var updated = await workspaces.UpdateAsync(update, new());
		Assert.Equal(("spring", "Spring sale", created.Created), (updated.Key, updated.DisplayName, updated.Created));
		Assert.Equal("Spring sale", (await workspaces.GetAsync("spring", new()))!.DisplayName);

		Assert.Equal("spring", (await workspaces.DeleteAsync("spring", new()))!.Key);
		Assert.Null(await workspaces.GetAsync("spring", new()));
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
		await items.CreateAsync("spring", new WorkspaceItem(second, null), new());
		Assert.Equal((first, "news"), (created.Reference, created.Category));

		var page = await items.ListAsync("spring", new ListWorkspaceItemOptions { PageIndex = 1, PageSize = 1 });
		Assert.Equal(second, Assert.Single(page).Reference);
		Assert.Equal(2, page.TotalItemCount);

		var updated = await items.UpdateAsync("spring", new WorkspaceItem(first, "sale"), new());
		Assert.Equal((first, "sale"), (updated.Reference, updated.Category));
		Assert.Equal("sale", (await items.GetAsync("spring", first, new()))!.Category);

		Assert.Equal(first, (await items.DeleteAsync("spring", first, new()))!.Reference);
		Assert.Null(await items.GetAsync("spring", first, new()));
		Assert.Equal(1, (await items.ListAsync("spring", new())).TotalItemCount);
	}

	private static async Task<(ContentReference, ContentReference)> TwoVersions(Host host)
	{
		var type = await host.Get<IContentTypeRepository>().CreateAsync(new ContentType("article", (ContentBaseType)"page")
		{
			Features = [ContentTypeFeature.Localization, ContentTypeFeature.Versioning],
		}, new());
		var contents = host.Get<IContentRepository>();
		var item = await contents.CreateAsync(new ContentItem(type, Guid.NewGuid().ToString("N"), "en") { DisplayName = "Hello", Container = "112694c940494b168560f88ea3264e85" }, new());
		var version = await contents.CreateVersionAsync(new ContentItem(type, item.Key, "en") { DisplayName = "Hello again" }, new());
		return (new(item.Key, "en", item.Version), new(version.Key, "en", version.Version));
	}
}
