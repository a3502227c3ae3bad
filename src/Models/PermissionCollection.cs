namespace Dalnonix.Cms.Preview1.Content.Models
{
    /// <summary>
    /// The permissions given to each identity on a resource.
    /// </summary>
    /// <param name="inheritedFrom">The key of the item the permissions are inherited from; null when set on the resource.</param>
    public sealed class PermissionCollection(string? inheritedFrom = null) : Dictionary<PermissionIdentity, ResourcePermission[]>
    {
        public string? InheritedFrom { get; } = inheritedFrom;
    }

    /// <summary>
    /// A user, role, application or audience that permissions are given to.
    /// </summary>
    public sealed record PermissionIdentity
    {
        public string Name { get; init; } = string.Empty;

        public PermissionIdentityType Type { get; init; }
    }

    /// <summary>
    /// The kind of a <see cref="PermissionIdentity"/>; compared without regard to case.
    /// </summary>
    public readonly record struct PermissionIdentityType
    {
        private readonly string? _value;

        private PermissionIdentityType(string value) => _value = value;

        public static readonly PermissionIdentityType User = new("User");
        public static readonly PermissionIdentityType Role = new("Role");
        public static readonly PermissionIdentityType Application = new("Application");
        public static readonly PermissionIdentityType Audience = new("Audience");

        public static explicit operator PermissionIdentityType(string value) => new(value ?? throw new ArgumentNullException(nameof(value)));

        public override string ToString() => _value ?? string.Empty;

        public bool Equals(PermissionIdentityType other) => StringComparer.OrdinalIgnoreCase.Equals(ToString(), other.ToString());

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }

    /// <summary>
    /// An action that a permission allows, such as "Read"; compared without regard to case. See
    /// <see cref="ContentPermission"/> and <see cref="ContentTypePermission"/>.
    /// </summary>
    public readonly record struct ResourcePermission
    {
        private readonly string? _value;

        private ResourcePermission(string value) => _value = value;

        public static explicit operator ResourcePermission(string value) => new(value ?? throw new ArgumentNullException(nameof(value)));

        public override string ToString() => _value ?? string.Empty;

        public bool Equals(ResourcePermission other) => StringComparer.OrdinalIgnoreCase.Equals(ToString(), other.ToString());

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
    }

    /// <summary>
    /// The permissions on content items.
    /// </summary>
    public static class ContentPermission
    {
        public static readonly ResourcePermission Read = (ResourcePermission)"Read";
        public static readonly ResourcePermission Create = (ResourcePermission)"Create";
        public static readonly ResourcePermission Edit = (ResourcePermission)"Edit";
        public static readonly ResourcePermission Delete = (ResourcePermission)"Delete";
        public static readonly ResourcePermission Publish = (ResourcePermission)"Publish";
        public static readonly ResourcePermission Administer = (ResourcePermission)"Administer";
    }

    /// <summary>
    /// The permissions on content types that are not also content permissions.
    /// </summary>
    public static class ContentTypePermission
    {
        /// <summary>Items of the type may be created.</summary>
        public static readonly ResourcePermission CreateContent = (ResourcePermission)"CreateContent";
    }
}
