// Stands in for the EPiServer host: the start data of a fresh in-memory host.
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer;

/// <summary>
/// System content types (root, wastebasket, folder, asset folder), system property groups, and the system
/// content: the root (ID 1), the wastebasket (ID 2) and the global asset root (ID 3).
/// </summary>
internal static class HostSeed
{
    internal static readonly Guid RootGuid = new("112694c9-4049-4b16-8560-f88ea3264e85");
    internal static readonly Guid WasteBasketGuid = new("3351107a-641c-45b1-a6f7-e5cccf905e60");
    internal static readonly Guid GlobalAssetsRootGuid = new("43f936c9-9b23-4ea3-97b2-61c538ad07c9");
    internal static readonly Guid RootTypeGuid = new("6704166f-4541-4438-8b38-55c1c469c198");
    internal static readonly Guid WasteBasketTypeGuid = new("386512ac-4b62-44b1-913e-720d552e9888");
    internal static readonly Guid FolderTypeGuid = new("04797b4f-9992-4ed9-b15a-b9fc955c4e1a");
    internal static readonly Guid AssetFolderTypeGuid = new("40d8bc5a-d507-4c8f-a3fb-6939fb1c7ec6");

    /// <summary>Seeds the stores and returns the asset folder type.</summary>
    internal static ContentType Seed(ContentTypeRepository contentTypes, TabDefinitionRepository tabs, ContentStore store)
    {
        var root = contentTypes.Seed("SystemRoot", RootTypeGuid, ContentTypeBase.Folder, null);
        var wasteBasket = contentTypes.Seed("SystemWastebasket", WasteBasketTypeGuid, ContentTypeBase.Folder, null);
        var folder = contentTypes.Seed("SystemFolder", FolderTypeGuid, ContentTypeBase.Folder, typeof(ContentFolder));
        var assetFolder = contentTypes.Seed("SystemAssetFolder", AssetFolderTypeGuid, ContentTypeBase.Folder, typeof(ContentAssetFolder));

        tabs.Seed("Information", 10);
        tabs.Seed("Settings", 20);

        store.Seed(ContentReference.RootID, RootGuid, root, 0, "Root", ownAccess: true);
        store.Seed(ContentReference.WasteBasketID, WasteBasketGuid, wasteBasket, ContentReference.RootID, "Wastebasket", ownAccess: false);
        store.Seed(ContentReference.GlobalAssetsRootID, GlobalAssetsRootGuid, folder, ContentReference.RootID, "Global assets", ownAccess: false);
        return assetFolder;
    }
}
