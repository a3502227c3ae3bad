/*
 * Orders a batch of content types so that each one follows every incoming type it refers to, or
 * throws an InvalidDependencyException describing what cannot be resolved. SortAndVerify collects
 * each type's references through ResolveDependencies and drops those already met by existing
 * types. It then scans the pending list repeatedly, moving out any type whose remaining references
 * have all been placed. When a full pass places nothing, ResolveMissingTypes and
 * ResolveCircularTypes classify the leftovers and ThrowDependencyException turns them into
 * messages. Key comparisons ignore case throughout.
 */
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;

namespace Dalnonix.Cms.Preview1.Content.Manifests;

internal sealed class ContentTypeDependencySorter
{
    public static List<IContentType> SortAndVerify(
        IEnumerable<IContentType> contentTypes,
        IEnumerable<IContentType> existingTypes)
    {
        var namedTypes = contentTypes.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var existing = existingTypes.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // References to existing types are removed here, so only keys of other incoming types, or
        // keys found nowhere, can hold a type back.
        var dependencies = contentTypes.Select(c => new ContentTypeDependency(c,
                                            ResolveDependencies(c).Where(d => !existing.Contains(d))))
                                       .ToList();
        var added = new List<ContentTypeDependency>();
        var addedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Count at the start of the current pass; a pass that ends with the same count placed
        // nothing, and no later pass could change that.
        var lastRemaining = dependencies.Count;
        var i = 0;
        while (dependencies.Count > 0)
        {
            var dependency = dependencies[i];
            // IsSupersetOf is true for an empty set, so types without references are placed at
            // once. Example: A refers to B, and B refers to nothing. Pass one skips A and places
            // B; pass two places A, giving B then A.
            if (addedNames.IsSupersetOf(dependency.Dependencies))
            {
                added.Add(dependency);
                addedNames.Add(dependency.Key);
                // The post-decrement steps i back so that the increment below lands on the element
                // that slid into the removed slot.
                dependencies.RemoveAt(i--);
            }

            if (++i >= dependencies.Count)
            {
                if (lastRemaining == dependencies.Count)
                {
                    // ThrowDependencyException throws on every path, so a stalled pass never
                    // returns a partial order.
                    ThrowDependencyException(ResolveMissingTypes(namedTypes, dependencies),
                                             ResolveCircularTypes(dependencies));
                }

                i = 0;
                lastRemaining = dependencies.Count;
            }
        }

        return added.Select(d => d.ContentType).ToList();
    }

    /// <summary>
    /// Lazily yields referenced keys: MayContainTypes entries except "*", base types and the type's
    /// own key, plus component and component-list content types and the reference and content types
    /// from GetTypes. Duplicates are kept, which does not affect the superset test.
    /// </summary>
    private static IEnumerable<string> ResolveDependencies(IContentType contentType)
    {
        foreach (var type in contentType.MayContainTypes.Where(x => x != "*" && !IsBaseType(x) && !IsSelfReferenced(x, contentType.Key)))
        {
            yield return type;
        }

        foreach (var property in contentType.Properties.Values)
        {
            if (property is IComponentProperty componentProperty && !string.IsNullOrEmpty(componentProperty.ContentType))
            {
                yield return componentProperty.ContentType;
            }

            if (property is IComponentListProperty componentListProperty && !string.IsNullOrEmpty(componentListProperty.Items.ContentType))
            {
                yield return componentListProperty.Items.ContentType;
            }

            // Only the first matching case runs, so a property implementing several of these
            // interfaces contributes only the types of the earliest case.
            switch (property)
            {
                case IContentReferenceProperty contentReferenceProperty:
                    foreach (var type in GetTypes(contentReferenceProperty.AllowedTypes, contentReferenceProperty.RestrictedTypes, contentType.Key))
                    {
                        yield return type;
                    }

                    break;
                case IContentProperty contentProperty:
                    foreach (var type in GetTypes(contentProperty.AllowedTypes, contentProperty.RestrictedTypes, contentType.Key))
                    {
                        yield return type;
                    }

                    break;
                case IContentReferenceListProperty contentReferenceListProperty:
                    foreach (var type in GetTypes(
                                 contentReferenceListProperty.Items.AllowedTypes,
                                 contentReferenceListProperty.Items.RestrictedTypes,
                                 contentType.Key))
                    {
                        yield return type;
                    }

                    break;
                case IContentListProperty contentListProperty:
                    foreach (var type in GetTypes(contentListProperty.Items.AllowedTypes,
                                                  contentListProperty.Items.RestrictedTypes,
                                                  contentType.Key))
                    {
                        yield return type;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// A key is missing when no incoming type has it, since keys of existing types were already
    /// filtered out. Types with no missing keys are skipped.
    /// </summary>
    private static IEnumerable<ContentTypeDependency> ResolveMissingTypes(HashSet<string> allTypes, IEnumerable<ContentTypeDependency> unresolvedTypes)
    {
        foreach (var t in unresolvedTypes)
        {
            var missing = t.Dependencies.Where(x => !allTypes.Contains(x)).OrderBy(x => x).ToList();
            if (missing.Count > 0)
            {
                yield return new ContentTypeDependency(t.ContentType, missing);
            }
        }
    }

    /// <summary>
    /// Reports, for each stalled type, its references to other types that are also still stalled.
    /// </summary>
    private static IEnumerable<ContentTypeDependency> ResolveCircularTypes(IEnumerable<ContentTypeDependency> unresolvedTypes)
    {
        var unresolvedNames = unresolvedTypes.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var t in unresolvedTypes)
        {
            var circular = t.Dependencies.Where(x => unresolvedNames.Contains(x)).OrderBy(x => x).ToList();
            if (circular.Count > 0)
            {
                yield return new ContentTypeDependency(t.ContentType, circular);
            }
        }
    }

    private static void ThrowDependencyException(
        IEnumerable<ContentTypeDependency> missingDependencies,
        IEnumerable<ContentTypeDependency> circularDependencies)
    {
        var messages = new List<string>();
        foreach (var m in missingDependencies)
        {
            messages.Add($"Content type '{m.Key}' has a dependency on '{string.Join(',', m.Dependencies)}' that could not be resolved.");
        }

        foreach (var c in circularDependencies)
        {
            messages.Add($"Content type '{c.Key}' has a circular dependency through '{string.Join(',', c.Dependencies)}'.");
        }

        // Through the single-message constructor, that message also becomes the only entry in
        // Details, so callers can always read Details.
        if (messages.Count == 1)
        {
            throw new InvalidDependencyException(messages[0]);
        }

        throw new InvalidDependencyException("The content types contained dependencies between content types that could not be resolved.", messages);
    }

    /// <summary>
    /// Allowed and restricted lists are merged, and base types and the type's own key are dropped.
    /// </summary>
    internal static IEnumerable<string> GetTypes(IEnumerable<string> allowed, IEnumerable<string> restricted, string currentKey)
    {
        return allowed.Concat(restricted)
                      .Where(x => !IsBaseType(x) && !IsSelfReferenced(x, currentKey));
    }

    internal static bool IsBaseType(string t)
    {
        return ContentBaseType.IsDefined(t);
    }

    internal static bool IsSelfReferenced(string t, string currentKey)
    {
        return StringComparer.OrdinalIgnoreCase.Equals(t, currentKey);
    }

    private record ContentTypeDependency(IContentType ContentType, IEnumerable<string> Dependencies)
    {
        public string Key => ContentType.Key;

        /// <summary>
        /// Redeclaring the positional property copies the sequence into a list once, so the lazy
        /// filtered query is not re-run on every pass.
        /// </summary>
        public IEnumerable<string> Dependencies { get; } = Dependencies.ToList();
    }
}
