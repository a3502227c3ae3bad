/*
 * Exercises the content repository of an in-memory host from end to end. xUnit builds a new
 * instance for each test, so each test gets a fresh Host, an "article" page type and a "box"
 * folder type. The article type has a localized Title, a Count and a required Flag. Each test also
 * gets one folder under Root, which is the default container for pages. Helpers build page items,
 * create folders, render version lists as "locale status" strings, and assert an exception type
 * and, for model errors, the faulty field. The tests trace creation, versioning, status rules,
 * delete and undelete, and copying, checking both the results and what the repository refuses.
 */
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Tests;

public class ContentItemTests : IDisposable
{
	/// <summary>
	/// These are keys of content that the host already holds. Root exists, has no versions and
	/// cannot be deleted. Wastebasket is refused as the key of a new item.
	/// </summary>
	private const string Root = "112694c940494b168560f88ea3264e85", Wastebasket = "3351107a641c45b1a6f7e5cccf905e60";

	private readonly Host _host = new();
	private readonly IContentRepository _items;
	private readonly IContentType _page, _folder;
	private readonly string _box;

	public ContentItemTests()
	{
		var types = _host.Get<IContentTypeRepository>();
		// Flag is required, so any page saved without it fails validation unless SkipValidation is
		// set. Title is localized, so pages need a locale.
		_page = types.CreateAsync(new ContentType("article", (ContentBaseType)"page")
		{
			Properties = { ["Title"] = new StringProperty { Localized = true }, ["Count"] = new IntegerProperty(), ["Flag"] = new BooleanProperty { Required = true } },
		}, new()).Result;
		// Folder items are created with a null locale and no status, which the create tests below
		// show is what this type demands.
		_folder = types.CreateAsync(new ContentType("box", (ContentBaseType)"folder"), new()).Result;
		_items = _host.Get<IContentRepository>();
		// Every Page built without an explicit container goes into this folder.
		_box = Folder(Root).Result;
	}

	public void Dispose() => _host.Dispose();

	private static string NewKey() => ContentKey.FormatAsKey(Guid.NewGuid());

	/// <summary>
	/// Fills all three properties, including the required Flag, so the built item passes validation
	/// as it stands.
	/// </summary>
	private ContentItem Page(string key, string? locale = "en", VersionStatus status = default, DateTimeOffset? delay = null, string? container = null) =>
		new(_page, key, locale)
		{
			Container = container ?? _box, DisplayName = $"{locale} {status}", Status = status, DelayPublishUntil = delay,
			Properties = { ["Title"] = $"title {locale}", ["Count"] = 3, ["Flag"] = true },
		};

	private async Task<string> Folder(string container) =>
		(await _items.CreateAsync(new ContentItem(_folder, NewKey(), null) { Container = container, DisplayName = "folder" }, new())).Key;

	/// <summary>
	/// With a null key the call lists versions across all items. Rendering each version as "en
	/// Draft" lets assertions compare whole ordered lists.
	/// </summary>
	private async Task<string[]> Versions(string? key, ListContentOptions options) =>
		(key is null ? await _items.ListVersionsAsync(options) : await _items.ListVersionsAsync(key, options))
			.Select(i => $"{i.Locale} {i.Status}").ToArray();

	/// <summary>
	/// The field check casts the error to InvalidModelException, so pass a field only when T is
	/// that type; any other exception is checked by its type alone.
	/// </summary>
	private static async Task<T> Fails<T>(Func<Task> call, string? field = null) where T : Exception
	{
		var error = await Assert.ThrowsAsync<T>(call);
		if (field is not null) Assert.Contains(field, ((InvalidModelException)(object)error).Errors.Keys);
		return error;
	}

	[Fact]
	public async Task Creates_versions_publishes_deletes_undeletes_and_copies_an_item()
	{
		var key = NewKey();
		var draft = await _items.CreateAsync(Page(key), new());
		// The update gives only DisplayName and Status, yet the result keeps Title and Count from
		// the draft, so properties that are left out keep their values.
		var renamed = await _items.UpdateVersionAsync(new ContentItem(_page, key, "en") { Version = draft.Version, DisplayName = "renamed", Status = VersionStatus.Draft }, new());
		Assert.Equal(("renamed", "title en", 3), (renamed.DisplayName, renamed.Properties["Title"], renamed.Properties["Count"]));
		var next = await _items.CreateVersionAsync(new ContentItem(_page, key, "en") { DisplayName = "next", Properties = { ["Title"] = "t2", ["Count"] = 4, ["Flag"] = false } }, new());
		// Publishing the second version makes it what GetAsync returns for the bare key, as the
		// assertions below check.
		var published = await _items.UpdateVersionStatusAsync(new ContentReference(key, "en", next.Version), VersionStatus.Published, new());

		Assert.Equal((VersionStatus.Draft, _box, "title en", 3, true), (draft.Status, draft.Container, draft.Properties["Title"], draft.Properties["Count"], draft.Properties["Flag"]));
		Assert.Equal((next.Version, VersionStatus.Published, 4, false), (published.Version, published.Status, published.Properties["Count"], published.Properties["Flag"]));
		// Listing is newest first, so the published second version comes before the first draft.
		Assert.Equal(["en Published", "en Draft"], await Versions(key, new()));
		Assert.Equal("next", (await _items.GetAsync(new(key), new()))?.DisplayName);

		// Deleting by bare key hides the item from ExistsAsync. Undelete then brings it back into
		// its old container, with its versions.
		Assert.Equal(key, (await _items.DeleteAsync(new(key), new()))?.Key);
		Assert.False(await _items.ExistsAsync(new(key)));
		Assert.Equal(_box, (await _items.UndeleteAsync(key, new())).Container);
		Assert.True(await _items.ExistsAsync(new(key, "en", draft.Version)));

		var other = await Folder(Root);
		// KeepPublishedStatus copies the item as a single published version into the other folder.
		// Without options, the copy goes beside the source as a single draft that holds the
		// published values (Title t2).
		var kept = await _items.CopyAsync(key, new() { Container = other, KeepPublishedStatus = true });
		var copy = await _items.CopyAsync(key, new());
		Assert.Equal((other, _box), (kept.Container, copy.Container));
		Assert.Equal(["en Published"], await Versions(kept.Key, new()));
		Assert.Equal(["en Draft"], await Versions(copy.Key, new()));
		Assert.Equal("t2", (await _items.GetAsync(new(copy.Key), new()))?.Properties["Title"]);
	}

	[Fact]
	public async Task Status_is_evaluated_and_mapped_to_a_save_action()
	{
		async Task<IContentItem> Create(VersionStatus status, DateTimeOffset? delay = null) => await _items.CreateAsync(Page(NewKey(), "en", status, delay), new());
		var future = DateTimeOffset.UtcNow.AddDays(1);

		Assert.Equal(VersionStatus.Draft, (await Create(default)).Status);
		Assert.Equal(VersionStatus.Ready, (await Create(VersionStatus.Ready)).Status);
		Assert.Equal(VersionStatus.Rejected, (await Create(VersionStatus.Rejected)).Status);
		Assert.Equal(VersionStatus.Published, (await Create(VersionStatus.Published)).Status);
		var scheduled = await Create(VersionStatus.Scheduled, future);
		Assert.Equal((VersionStatus.Scheduled, future.UtcDateTime), (scheduled.Status, scheduled.DelayPublishUntil?.UtcDateTime));
		// A publish date that has already passed turns Scheduled into Published at once.
		Assert.Equal(VersionStatus.Published, (await Create(VersionStatus.Scheduled, DateTimeOffset.UtcNow.AddDays(-1))).Status);
		// Scheduled needs a date and any other status forbids one. PreviouslyPublished and
		// undefined values such as 42 are model errors on Status.
		await Fails<InvalidModelException>(() => Create(VersionStatus.Scheduled), nameof(ContentItem.DelayPublishUntil));
		await Fails<InvalidModelException>(() => Create(VersionStatus.Draft, future), nameof(ContentItem.DelayPublishUntil));
		await Fails<InvalidModelException>(() => Create(VersionStatus.PreviouslyPublished), nameof(ContentItem.Status));
		await Fails<InvalidModelException>(() => Create((VersionStatus)42), nameof(ContentItem.Status));
		// InReview is refused as an operation rather than as a model error, so no field is
		// checked.
		await Fails<InvalidResourceOperationException>(() => Create(VersionStatus.InReview));
		// A missing required Flag is reported under "properties.Flag". SkipValidation lets the
		// same item save as a Draft.
		await Fails<InvalidModelException>(() => _items.CreateAsync(new ContentItem(_page, NewKey(), "en") { Container = _box }, new()), "properties.Flag");
		Assert.Equal(VersionStatus.Draft, (await _items.CreateAsync(new ContentItem(_page, NewKey(), "en") { Container = _box }, new() { SkipValidation = true })).Status);
		// Folder types take no status, so even Draft is refused.
		await Fails<InvalidModelException>(() => _items.CreateAsync(new ContentItem(_folder, NewKey(), null) { Container = _box, Status = VersionStatus.Draft }, new()), nameof(ContentItem.Status));

		var key = NewKey();
		var first = (await _items.CreateAsync(Page(key), new())).Version;
		ContentReference At(string? version) => new(key, null, version);
		// Changing the status keeps the same version identifier instead of making a new version.
		Assert.Equal(first, (await _items.UpdateVersionStatusAsync(At(first), VersionStatus.Scheduled, new() { DelayPublishUntil = future })).Version);
		// These error keys are lowercase parameter names: a default status and a reference without
		// a version are both refused.
		await Fails<InvalidModelException>(() => _items.UpdateVersionStatusAsync(At(first), default, new()), "status");
		await Fails<InvalidModelException>(() => _items.UpdateVersionStatusAsync(At(null), VersionStatus.Ready, new()), "reference");
		// Unlike create, an update must state a status; it does not fall back to Draft.
		await Fails<InvalidModelException>(() => _items.UpdateVersionAsync(new ContentItem(_page, key, "en") { Version = first }, new()), nameof(ContentItem.Status));
		Assert.Equal(VersionStatus.Published, (await _items.UpdateVersionStatusAsync(At(first), VersionStatus.Published, new())).Status);
		// A published version cannot be moved back to Draft.
		await Fails<InvalidResourceOperationException>(() => _items.UpdateVersionStatusAsync(At(first), VersionStatus.Draft, new()));
		// Publishing a newer version turns the first version into PreviouslyPublished, and an
		// update cannot publish it again.
		await _items.CreateVersionAsync(Page(key, status: VersionStatus.Published), new());
		await Fails<InvalidResourceOperationException>(() => _items.UpdateVersionAsync(new ContentItem(_page, key, "en") { Version = first, Status = VersionStatus.Published }, new()));
		Assert.Equal(["en PreviouslyPublished"], await Versions(key, new() { Statuses = [VersionStatus.PreviouslyPublished] }));
		// Across all items only two versions match: the Ready page and the page scheduled for the
		// future at the start of this test. The version scheduled further down was published
		// since, so it no longer counts.
		Assert.Equal(["en Scheduled", "en Ready"], await Versions(null, new() { Statuses = [VersionStatus.Ready, VersionStatus.Scheduled] }));
	}

	[Fact]
	public async Task Delete_keeps_published_and_first_versions_and_the_master_locale()
	{
		var key = NewKey();
		var first = (await _items.CreateAsync(Page(key), new())).Version;
		// While the first version is the item's only version, deleting it is refused.
		await Fails<InvalidResourceOperationException>(() => _items.DeleteAsync(new(key, null, first), new()));
		var published = (await _items.CreateVersionAsync(Page(key, status: VersionStatus.Published), new())).Version;
		await _items.CreateVersionAsync(Page(key, "sv"), new());
		await _items.CreateVersionAsync(Page(key, "de"), new());
		// The published version cannot be deleted by version either.
		await Fails<InvalidResourceOperationException>(() => _items.DeleteAsync(new(key, null, published), new()));
		// Version first belongs to the en locale, so asking for it in sv finds nothing and gives
		// null rather than an error.
		Assert.Null(await _items.DeleteAsync(new(key, "sv", first), new()));
		// Once other versions exist, the same first version can be deleted.
		Assert.Equal(first, (await _items.DeleteAsync(new(key, "en", first), new()))?.Version);
		Assert.Equal(["de Draft", "sv Draft", "en Published"], await Versions(key, new()));
		// An ill-formed locale in the filter matches nothing and raises no error.
		Assert.Equal(["sv Draft"], await Versions(key, new() { Locales = ["sv", "xx-!!"] }));
		Assert.Equal(["de Draft", "en Published"], await Versions(key, new() { Locales = ["de", "en"], PageSize = 2 }));
		// "*" matches every locale, and TotalItemCount counts all three matches whatever page is
		// asked for.
		Assert.Equal(3, (await _items.ListVersionsAsync(key, new() { Locales = ["*", "sv"], PageIndex = 1, PageSize = 2 })).TotalItemCount);
		Assert.Empty(await Versions(key, new() { Locales = ["!!"] }));
		// An empty locale matches the folder's unlocalized version. That version is Published even
		// though the folder was created with no status.
		Assert.Equal(["folder Published"], (await _items.ListVersionsAsync(_box, new() { Locales = [""] })).Select(i => $"{i.DisplayName} {i.Status}"));

		// A reference with a locale but no version removes that whole locale. The master locale en
		// is refused, both here and below once it is the only locale left.
		await Fails<InvalidResourceOperationException>(() => _items.DeleteAsync(new(key, "en"), new()));
		Assert.Equal("sv", (await _items.DeleteAsync(new(key, "sv"), new()))?.Locale);
		// Asking to delete a locale the item does not have gives null.
		Assert.Null(await _items.DeleteAsync(new(key, "fr"), new()));
		await _items.DeleteAsync(new(key, "de"), new());
		Assert.Equal(["en"], (await _items.GetMetadataAsync(key))!.Locales.Keys);
		await Fails<InvalidResourceOperationException>(() => _items.DeleteAsync(new(key, "en"), new()));
		var folderVersion = (await _items.GetAsync(new(_box), new()))!.Version;
		// The folder's single version is refused, just like the page's single version earlier.
		await Fails<InvalidResourceOperationException>(() => _items.DeleteAsync(new(_box, null, folderVersion), new()));
		// Root cannot be deleted at all, and the refusal is a restriction rather than an invalid
		// operation.
		await Fails<RestrictedResourceException>(() => _items.DeleteAsync(new(Root), new()));

		await _items.DeleteAsync(new(key), new());
		// This deletes the box as well, which holds the page deleted just before. A second delete
		// of the box gives null.
		await _items.DeleteAsync(new(_box), new());
		Assert.Null(await _items.DeleteAsync(new(_box), new()));
		// Undelete is refused while the page's container is itself deleted.
		await Fails<InvalidResourceOperationException>(() => _items.UndeleteAsync(key, new()));
		// Deleted items drop out of the version listing across items.
		Assert.Empty(await Versions(null, new() { Locales = ["en"] }));
		// A permanent delete works on an item that is already deleted and takes the page inside it
		// along, so undelete then finds no such key.
		Assert.Equal(_box, (await _items.DeleteAsync(new(_box), new() { Permanent = true }))?.Key);
		await Fails<ResourceNotFoundException>(() => _items.UndeleteAsync(key, new()));
	}

	[Fact]
	public async Task Create_refuses_bad_keys_versions_and_containers()
	{
		// This deleted folder is used below both as a key and as a container, and both uses must
		// be refused.
		var deleted = await Folder(Root);
		await _items.DeleteAsync(new(deleted), new());
		var key = NewKey();

		// Keys must be a GUID in the 32-hex-digit form that NewKey makes. A blank key, a non-GUID
		// key and the Wastebasket key are refused.
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page(" "), new()), nameof(ContentItem.Key));
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page(Wastebasket), new()), nameof(ContentItem.Key));
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page("not-a-guid"), new()), nameof(ContentItem.Key));
		var versioned = Page(key);
		versioned.Version = "5";
		// A new item may not bring its own version.
		await Fails<InvalidModelException>(() => _items.CreateAsync(versioned, new()), nameof(ContentItem.Version));
		// The keys of existing items conflict, including the keys of deleted items.
		await Fails<ConflictingResourceException>(() => _items.CreateAsync(Page(_box), new()));
		await Fails<ConflictingResourceException>(() => _items.CreateAsync(Page(deleted), new()));
		// The container is required, and it must be an existing, undeleted item other than the new
		// item itself.
		await Fails<InvalidModelException>(() => _items.CreateAsync(new ContentItem(_page, key, "en"), new()), nameof(ContentItem.Container));
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page(key, container: NewKey()), new()), nameof(ContentItem.Container));
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page(key, container: deleted), new()), nameof(ContentItem.Container));
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page(key, container: key), new()), nameof(ContentItem.Container));
		var both = Page(key);
		both.Owner = _box;
		// Setting Owner and Container together is refused on Container.
		await Fails<InvalidModelException>(() => _items.CreateAsync(both, new()), nameof(ContentItem.Container));
		// The locale must fit the type: the localized page needs one, and the folder must have
		// none.
		await Fails<InvalidModelException>(() => _items.CreateAsync(Page(key, null), new()), nameof(ContentItem.Locale));
		await Fails<InvalidModelException>(() => _items.CreateAsync(new ContentItem(_folder, key, "en") { Container = _box }, new()), nameof(ContentItem.Locale));
		// A type that was never created in the repository gets its own exception.
		await Fails<InvalidContentTypeException>(() => _items.CreateAsync(new ContentItem(new ContentType("nothing", (ContentBaseType)"page"), key, "en") { Container = _box }, new()));

		// None of the refused attempts left the key behind.
		Assert.False(await _items.ExistsAsync(new(key)));
		Assert.Equal(_box, (await _items.CreateAsync(Page(key), new())).Container);
		// A version named on CreateVersionAsync is refused as an operation.
		await Fails<InvalidResourceOperationException>(() => _items.CreateVersionAsync(new ContentItem(_page, key, "en") { Version = "999", Properties = { ["Flag"] = true } }, new()));
		// An unknown key cannot be listed. Root exists, yet it has no versions and gives no
		// content.
		await Fails<ResourceNotFoundException>(() => _items.ListVersionsAsync(NewKey(), new()));
		Assert.Empty(await _items.ListVersionsAsync(Root, new()));
		Assert.True(await _items.ExistsAsync(new(Root)));
		Assert.Null(await _items.GetAsync(new(Root), new()));
	}
}
