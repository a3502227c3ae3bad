/*
 * Exercises the content repository's tree operations (metadata, moves through UpdateMetadataAsync,
 * paths, item and asset listings, permissions and deletion), each test on a fresh Host. Tree
 * builds the shared fixture through the add-on's repositories: published article A, box B and
 * article C as items under Root, and file F attached to A as an asset through Owner rather than
 * Container. Grant writes access entries directly through the EPiServer repository, so tests can
 * see how native security shows up in metadata and listings. Keys reduces results to key arrays,
 * so the assertions check order as well as membership.
 */
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Web;
using VersionStatus = Dalnonix.Cms.Preview1.Content.Models.VersionStatus;

namespace Dalnonix.Cms.Tests;

public class ContentTreeTests
{
	/// <summary>
	/// Container of A, B and C in the fixture. The tests expect it to act as a system item: its own
	/// path is empty, and moving it throws RestrictedResourceException.
	/// </summary>
	private const string Root = "112694c940494b168560f88ea3264e85";
	/// <summary>
	/// These are Key(1) to Key(4), numbered in the order Tree creates A, B, F and C. The listings
	/// asserted below follow that creation order.
	/// </summary>
	private static readonly string A = Key(1), B = Key(2), F = Key(3), C = Key(4);

	[Fact]
	public async Task A_tree_with_an_asset_gives_metadata_move_path_items_and_assets()
	{
		using var host = new Host();
		var repo = await Tree(host);

		var page = await repo.GetMetadataAsync(A);
		// A sits directly under Root with no Owner. HasItems is false because F hangs off A as an
		// asset, and an asset does not count as an item.
		Assert.Equal(("article", Root, null, false), (page!.ContentType, page.Container, page.Owner, page.HasItems));
		Assert.Equal(LocaleStatus.Published, Assert.Single(page.Locales, l => l.Key == "en").Value.Status);
		var asset = await repo.GetMetadataAsync(F);
		Assert.Equal(("file", null, A), (asset!.ContentType, asset.Container, asset.Owner));
		Assert.Equal([F], Keys(await repo.ListAssetsAsync(A, new())));

		// Moving is a metadata update that sets only Container. Afterwards A is listed under B and
		// no longer under Root.
		var moved = await repo.UpdateMetadataAsync(new ContentMetadata(A, "") { Container = B }, new());
		Assert.Equal(B, moved.Container);
		Assert.True((await repo.GetMetadataAsync(B))!.HasItems);
		// The path runs from the top non-system ancestor down to the item itself. Root is left
		// out, and the step from F to A goes through F's Owner.
		Assert.Equal([B, A, F], Keys(await repo.GetPathAsync(F, new())));
		Assert.Equal([B, C], Keys(await repo.ListItemsAsync(Root, new())));
		Assert.Equal([A], Keys(await repo.ListItemsAsync(B, new())));

		// Setting Owner turns B from an item into an asset of C, so Container comes back null. The
		// update tests reject metadata that sets both.
		var intoAssets = await repo.UpdateMetadataAsync(new ContentMetadata(B, "") { Owner = C }, new());
		Assert.Equal((null, C), (intoAssets.Container, intoAssets.Owner));
		Assert.Equal([B], Keys(await repo.ListAssetsAsync(C, new())));
	}

	[Fact]
	public async Task Metadata_shows_locales_permissions_and_deleted_stamps()
	{
		using var host = new Host();
		var repo = await Tree(host);
		// Adds a second locale with no Status set. It is expected to read as Draft, while "en"
		// stays Published.
		await repo.CreateVersionAsync(new ContentItem((await host.Get<IContentTypeRepository>().GetAsync("article"))!, A, "sv") { DisplayName = "A sv" }, new());
		// Gives B its own non-inherited entries: a role with Read and Edit, a user with
		// Administer, and a NoAccess role. The NoAccess role is expected to drop out, which leaves
		// two identities.
		Grant(host, B, new("Everyone", AccessLevel.Read | AccessLevel.Edit), new("ann", AccessLevel.Administer, SecurityEntityType.User), new("Guests", AccessLevel.NoAccess));
		await repo.UpdateMetadataAsync(new ContentMetadata(A, "") { Container = B }, new());

		var page = (await repo.GetMetadataAsync(A))!;
		Assert.Equal([("en", "A", LocaleStatus.Published), ("sv", "A sv", LocaleStatus.Draft)],
			page.Locales.Select(l => (l.Key, l.Value.DisplayName, l.Value.Status)).OrderBy(l => l.Key));
		// Once A is under B it has no entries of its own. It reports B as InheritedFrom and
		// carries B's permission set, while B, which owns its entries, reports null.
		Assert.Equal(B, page.Permissions.InheritedFrom);
		var own = (await repo.GetMetadataAsync(B))!.Permissions;
		Assert.Null(own.InheritedFrom);
		Assert.Equal(page.Permissions, own);
		// Identities are looked up by name and type. The combined Read|Edit flags come back split
		// into one ContentPermission each.
		Assert.Equal([ContentPermission.Read, ContentPermission.Edit], own[new() { Name = "Everyone", Type = PermissionIdentityType.Role }]);
		Assert.Equal([ContentPermission.Administer], own[new() { Name = "ann", Type = PermissionIdentityType.User }]);
		Assert.Equal(2, own.Count);
		// C never got entries of its own, so its permissions are inherited from Root.
		Assert.Equal(Root, (await repo.GetMetadataAsync(C))!.Permissions.InheritedFrom);

		var withDeleted = new GetContentMetadataOptions { AllowDeleted = true };
		await repo.DeleteAsync(new(F), new DeleteContentOptions());
		await repo.DeleteAsync(new(B), new DeleteContentOptions());
		// A itself was not deleted, yet a plain read returns null because its container B was.
		Assert.Null(await repo.GetMetadataAsync(A));
		var asset = (await repo.GetMetadataAsync(F, withDeleted))!;
		Assert.Equal((null, A), (asset.Container, asset.Owner));
		var deleted = (await repo.GetMetadataAsync(B, withDeleted))!;
		// Deleted items keep their last Container. Their Deleted stamps must not be earlier than
		// A's creation time.
		Assert.Equal((Root, ""), (deleted.Container, deleted.DeletedBy));
		Assert.True(deleted.Deleted >= page.Created && asset.Deleted >= page.Created);
		Assert.Equal(B, (await repo.GetMetadataAsync(A, withDeleted))!.Container);
		// C was not touched, so even with AllowDeleted its Deleted stays null.
		Assert.Null((await repo.GetMetadataAsync(C, withDeleted))!.Deleted);
	}

	/// <summary>
	/// G, which is Key(5), is a media-based file created as an item under Root, unlike F. So it
	/// shows up in ListItems but not in asset lists.
	/// </summary>
	[Fact]
	public async Task ListItems_filters_by_type_keys_and_base_names_pages_and_leaves_out_deleted_and_unreadable_children()
	{
		using var host = new Host();
		var repo = await Tree(host);
		var file = (await host.Get<IContentTypeRepository>().GetAsync("file"))!;
		await repo.CreateAsync(new ContentItem(file, Key(5), null) { Container = Root, DisplayName = "G" }, new());
		// Lists Root's children filtered by the given content types. With no arguments there is no
		// filter.
		async Task<string[]> List(params string[] types) => Keys(await repo.ListItemsAsync(Root, new() { ContentTypes = types }));

		// A filter matches either a type key ("article", "box") or a base name ("page", "folder",
		// "media"). Several filters combine as a union.
		Assert.Equal([A, C], await List("article"));
		Assert.Equal([B], await List("folder"));
		Assert.Equal([A, B, C], await List("page", "box"));
		Assert.Equal([Key(5)], await List("media"));
		// A base with no items and an unknown name both give an empty list rather than an error.
		Assert.Empty(await List("image"));
		Assert.Empty(await List("unknown"));
		// The blank filter adds no match, so only the box entry counts.
		Assert.Equal([B], await List(" ", "box"));
		// Root has four children (A, B, C, G) and the page size is three. PageIndex 1 is the
		// second page and holds only G, while TotalItemCount still counts all four.
		var page = await repo.ListItemsAsync(Root, new() { PageIndex = 1, PageSize = 3 });
		Assert.Equal((Key(5), 4), (Assert.Single(page).Key, page.TotalItemCount));
		Assert.Equal([F], Keys(await repo.ListAssetsAsync(A, new() { ContentTypes = ["media"] })));
		Assert.Empty(await repo.ListAssetsAsync(A, new() { ContentTypes = ["page"] }));
		Assert.Empty(await repo.ListAssetsAsync(C, new()));

		// C is deleted, and A stops inheriting and gets only an Admins read entry. After that the
		// unfiltered listing keeps only B and G, and listing under the deleted C throws.
		await repo.DeleteAsync(new(C), new DeleteContentOptions());
		Grant(host, A, new AccessControlEntry("Admins", AccessLevel.Read));
		Assert.Equal([B, Key(5)], await List());
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => repo.ListItemsAsync(C, new()));
	}

	[Fact]
	public async Task UpdateMetadata_rejects_its_own_container_a_container_with_an_owner_and_an_owner_without_assets()
	{
		using var host = new Host();
		var repo = await Tree(host);
		// Each rejected update must raise exactly one error, and Fails returns the member that
		// error is filed under.
		async Task<string> Fails(ContentMetadata metadata) =>
			Assert.Single((await Assert.ThrowsAsync<InvalidModelException>(() => repo.UpdateMetadataAsync(metadata, new()))).Errors.Keys);

		// An item cannot be its own container. Setting both Container and Owner, or naming an
		// unknown container key, is also filed under Container.
		Assert.Equal("Container", await Fails(new(C, "") { Container = C }));
		Assert.Equal("Container", await Fails(new(C, "") { Container = B, Owner = A }));
		Assert.Equal("Container", await Fails(new(C, "") { Container = Key(9) }));
		// The owner must exist and must take assets. B, a folder-based box, does not take assets.
		Assert.Equal("Owner", await Fails(new(C, "") { Owner = Key(9) }));
		Assert.Equal("Owner", await Fails(new(C, "") { Owner = B }));
		// Root is a system item and refuses the move with RestrictedResourceException rather than
		// a model error.
		await Assert.ThrowsAsync<RestrictedResourceException>(() => repo.UpdateMetadataAsync(new(Root, "") { Container = B }, new()));
		// None of the rejected updates changed C.
		Assert.Equal(Root, (await repo.GetMetadataAsync(C))!.Container);
	}

	[Fact]
	public async Task Path_stops_at_a_system_ancestor_and_is_empty_below_a_deleted_one()
	{
		using var host = new Host();
		var repo = await Tree(host);

		// C lies directly under the system Root, so its path holds only C. Root's own path is
		// empty.
		Assert.Equal([C], Keys(await repo.GetPathAsync(C, new())));
		Assert.Empty(await repo.GetPathAsync(Root, new()));
		await repo.UpdateMetadataAsync(new ContentMetadata(A, "") { Container = B }, new());
		// After the move F's path is B, A, F. The second page of size two holds only F.
		var page = await repo.GetPathAsync(F, new() { PageIndex = 1, PageSize = 2 });
		Assert.Equal((F, 3), (Assert.Single(page).Key, page.TotalItemCount));

		// With B deleted, F's path comes back empty. Asking for the path of A, which sits directly
		// under the deleted B, throws ResourceNotFoundException.
		await repo.DeleteAsync(new(B), new DeleteContentOptions());
		Assert.Empty(await repo.GetPathAsync(F, new()));
		await Assert.ThrowsAsync<ResourceNotFoundException>(() => repo.GetPathAsync(A, new()));
	}

	/// <summary>
	/// Resolves the add-on key as an "N"-format Guid through the permanent link mapper to reach the
	/// EPiServer content, then edits a writable clone of it. Setting IsInherited to false makes the
	/// added entries the item's own, which is why B then reports a null InheritedFrom. Publishing
	/// with SkipValidation stores the change without running content validation.
	/// </summary>
	private static void Grant(Host host, string key, params AccessControlEntry[] entries)
	{
		var epi = host.Get<EPiServer.IContentRepository>();
		var link = host.Get<IPermanentLinkMapper>().Find(Guid.ParseExact(key, "N"))!.ContentReference;
		epi.TryGet<ContentBase>(link, new(), out var content);
		var writable = (ContentBase)content.CreateWritableClone();
		var access = writable.GetContentSecurityDescriptor();
		access.IsInherited = false;
		foreach (var entry in entries) access.Entries.Add(entry);
		epi.Save(writable, SaveAction.Publish | SaveAction.SkipValidation);
	}

	/// <summary>
	/// Creates the three types before the items that use them, and A before F, which names A as its
	/// Owner. A is the only version marked Published. B and F are created with a null locale. F is
	/// attached through Owner, so it becomes an asset of A and not an item of Root.
	/// </summary>
	private static async Task<IContentRepository> Tree(Host host)
	{
		var types = host.Get<IContentTypeRepository>();
		var repo = host.Get<IContentRepository>();
		var article = await types.CreateAsync(new ContentType("article", (ContentBaseType)"page"), new());
		var box = await types.CreateAsync(new ContentType("box", (ContentBaseType)"folder"), new());
		var file = await types.CreateAsync(new ContentType("file", (ContentBaseType)"media"), new());
		await repo.CreateAsync(new ContentItem(article, A, "en") { Container = Root, DisplayName = "A", Status = VersionStatus.Published }, new());
		await repo.CreateAsync(new ContentItem(box, B, null) { Container = Root, DisplayName = "B" }, new());
		await repo.CreateAsync(new ContentItem(file, F, null) { Owner = A, DisplayName = "F" }, new());
		await repo.CreateAsync(new ContentItem(article, C, "en") { Container = Root, DisplayName = "C" }, new());
		return repo;
	}

	private static string[] Keys(IEnumerable<IContentMetadata> items) => items.Select(i => i.Key).ToArray();

	/// <summary>
	/// Formats n as 32 lower-case hex digits with leading zeros. For example, Key(1) is 31 zeros
	/// followed by 1, a form that Guid.ParseExact accepts with "N".
	/// </summary>
	private static string Key(int n) => $"{n:x32}";
}
