// Stands in for the EPiServer host: access levels, access entries and the evaluators that read them, in memory.
using System.Security.Principal;
using EPiServer.Core;

namespace EPiServer.Security;

[Flags]
public enum AccessLevel
{
    NoAccess = 0,
    Read = 1,
    Create = 2,
    Edit = 4,
    Delete = 8,
    Publish = 16,
    Administer = 32,
    Undefined = 1 << 29,
    NotSet = 1 << 30,
}

public enum SecurityEntityType
{
    Role,
    User,
    Application,
    Audience,
}

/// <summary>The access one role, user, application or audience has.</summary>
public class AccessControlEntry(string name, AccessLevel access, SecurityEntityType entityType = SecurityEntityType.Role)
{
    public string Name { get; } = name;
    public AccessLevel Access { get; } = access;
    public SecurityEntityType EntityType { get; } = entityType;
}

/// <summary>Access entries; inherited ones are those of the nearest ancestor that has its own.</summary>
public class AccessControlList
{
    public IList<AccessControlEntry> Entries { get; } = new List<AccessControlEntry>();
    public bool IsInherited { get; set; } = true;

    internal AccessControlList Copy()
    {
        var copy = new AccessControlList { IsInherited = IsInherited };
        foreach (var entry in Entries) copy.Entries.Add(entry);
        return copy;
    }
}

/// <summary>Answers whether a user has an access level on content.</summary>
public interface IContentAccessEvaluator
{
    bool HasAccess(IContent content, IPrincipal? principal, AccessLevel access);
}

/// <summary>The current user.</summary>
public interface IPrincipalAccessor
{
    IPrincipal Principal { get; }
}

internal sealed class PrincipalAccessor : IPrincipalAccessor
{
    public IPrincipal Principal { get; } = new GenericPrincipal(new GenericIdentity(""), null);

    internal string UserName => Principal.Identity?.Name ?? "";
}

/// <summary>
/// Grants what the matching entries grant (the role Everyone matches every user); content without
/// entries is open to everyone. Without a principal, the current user is asked for.
/// </summary>
internal sealed class ContentAccessEvaluator(PrincipalAccessor principalAccessor) : IContentAccessEvaluator
{
    public bool HasAccess(IContent content, IPrincipal? principal, AccessLevel access) =>
        content is not IContentSecurable securable ||
        Grants(securable.GetContentSecurityDescriptor().Entries, principal ?? principalAccessor.Principal, access);

    internal static bool Grants(ICollection<AccessControlEntry> entries, IPrincipal? principal, AccessLevel access)
    {
        if (entries.Count == 0) return true;
        var granted = entries.Where(e => Matches(e, principal)).Aggregate(AccessLevel.NoAccess, (a, e) => a | e.Access);
        return (granted & access) == access;
    }

    private static bool Matches(AccessControlEntry entry, IPrincipal? principal) => entry.EntityType switch
    {
        SecurityEntityType.User => string.Equals(entry.Name, principal?.Identity?.Name, StringComparison.OrdinalIgnoreCase),
        SecurityEntityType.Role => entry.Name.Equals("Everyone", StringComparison.OrdinalIgnoreCase) || principal?.IsInRole(entry.Name) == true,
        _ => false,
    };
}
