using System;
using System.Collections.Generic;

namespace Dalnonix.Cms.Preview1.Content
{
    /// <summary>
    /// GUIDs of the host's system content types: those of the root, the wastebasket, folders and asset
    /// folders.
    /// </summary>
    internal static class SystemContentTypes
    {
        private static readonly Guid Root = new("6704166f-4541-4438-8b38-55c1c469c198");
        private static readonly Guid Wastebasket = new("386512ac-4b62-44b1-913e-720d552e9888");
        private static readonly Guid Folder = new("04797b4f-9992-4ed9-b15a-b9fc955c4e1a");
        private static readonly Guid AssetFolder = new("40d8bc5a-d507-4c8f-a3fb-6939fb1c7ec6");

        /// <summary>
        /// Types that are not exposed as content types. The folder type stays visible, so folders can be
        /// created with it.
        /// </summary>
        public static readonly IReadOnlySet<Guid> Hidden = new HashSet<Guid> { Root, Wastebasket, AssetFolder };

        /// <summary>
        /// Types whose content is not exposed as items; asset folders are reached only through their owner.
        /// </summary>
        public static readonly IReadOnlySet<Guid> HiddenContent = new HashSet<Guid> { AssetFolder };

        /// <summary>
        /// Every system type; these are read-only and report their source as "system".
        /// </summary>
        public static readonly IReadOnlySet<Guid> All = new HashSet<Guid> { Root, Wastebasket, Folder, AssetFolder };
    }
}
