/*
 * Converts an EPiServer access control entry into a PermissionIdentity that keeps the entry's
 * name. The four known security entity types map to matching identity types, and any other value
 * is carried over by its text name.
 */
using System;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping
{
    internal static class AccessControlEntryMapper
    {
        public static PermissionIdentity ToPermissionIdentity(this EPiServer.Security.AccessControlEntry entry)
        {
            // Entity types outside the four listed are converted from their enum name. For
            // example, a value named "Group" becomes the PermissionIdentityType cast from the
            // string "Group", so the result never fails here.
            var type = entry.EntityType switch
            {
                EPiServer.Security.SecurityEntityType.Application => PermissionIdentityType.Application,
                EPiServer.Security.SecurityEntityType.Role        => PermissionIdentityType.Role,
                EPiServer.Security.SecurityEntityType.User        => PermissionIdentityType.User,
                EPiServer.Security.SecurityEntityType.Audience    => PermissionIdentityType.Audience,
                _                                                 => (PermissionIdentityType) entry.EntityType.ToString(),
            };

            return new PermissionIdentity
            {
                Name = entry.Name,
                Type = type,
            };
        }
    }
}
