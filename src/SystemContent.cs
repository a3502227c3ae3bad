using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Cms.Preview1.Content
{
    /// <summary>
    /// Content keys (32 lower-case hex digits) of the host's system content items: the root, the
    /// wastebasket and the global asset root. Keys compare ignoring case.
    /// </summary>
    internal static class SystemContent
    {
        private const string RootKey = "112694c940494b168560f88ea3264e85";
        private const string WastebasketKey = "3351107a641c45b1a6f7e5cccf905e60";
        private const string GlobalAssetsRootKey = "43f936c99b234ea397b261c538ad07c9";

        /// <summary>
        /// Items that are never exposed: a lookup by their key finds nothing.
        /// </summary>
        public static readonly IReadOnlySet<string> Hidden =
            new HashSet<string>(new[] { WastebasketKey }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Items that are read-only: they can be found and their children listed, but they are not
        /// updated, deleted, copied or listed by version.
        /// </summary>
        public static readonly IReadOnlySet<string> Restricted =
            new HashSet<string>(new[] { RootKey, GlobalAssetsRootKey }, StringComparer.OrdinalIgnoreCase);

        public static readonly IReadOnlySet<string> AllKeys =
            new HashSet<string>(Hidden.Concat(Restricted), StringComparer.OrdinalIgnoreCase);

        public static readonly IReadOnlySet<Guid> AllGuids =
            AllKeys.Select(key => Guid.ParseExact(key, "N")).ToHashSet();
    }
}
