/*
 * Maps CMS tab definitions to read-only public property groups and back. The group definition
 * repository is used only to report where a group is defined.
 */
using System;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping;

internal class PropertyGroupMapper {
private readonly GroupDefinitionRepository _epiGroupRepository;
public PropertyGroupMapper(GroupDefinitionRepository epiGroupRepository) {
_epiGroupRepository = epiGroupRepository ?? throw new ArgumentNullException(nameof(epiGroupRepository));
}
public IPropertyGroup MapToPublic(TabDefinition tabDefinition) {
return new PropertyGroup(tabDefinition.Name) {
DisplayName = tabDefinition.DisplayName ?? "",
Source = GetSource(tabDefinition),
SortOrder = tabDefinition.SortIndex
}.AsReadOnly();
}

/// <summary>
/// Without an existing tab, a new one named after the key is created. An existing tab keeps its
/// name, and an empty display name is stored as null.
/// </summary>
public TabDefinition MapToInternal(PropertyGroup publicGroup, TabDefinition? existing = null) {
existing ??= new TabDefinition {
Name = publicGroup.Key
};

existing.DisplayName = EmptyToNull(publicGroup.DisplayName);
existing.SortIndex = publicGroup.SortOrder;
return existing;
}

/// <summary>
/// serverModel wins over system when both apply, and an empty string is returned when neither does.
/// </summary>
private string GetSource(TabDefinition tabDefinition) {
// Code might be in server code base
var groupDefinition = _epiGroupRepository.Load(tabDefinition.Name);

if (groupDefinition != null) {
    return "serverModel";
}

return tabDefinition.IsSystemTab ? "system" : ""; // no source
}

private static string? EmptyToNull(string? s) => string.IsNullOrEmpty(s) ? null : s;
}
