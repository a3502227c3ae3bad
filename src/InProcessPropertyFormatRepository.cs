/*
 * Exposes the inner repository's property definition types as public property formats, together
 * with a fixed read-only "json" format. GetAsync checks the key for "json" before any lookup.
 * ListAsync always appends that format after the mapped types. Both methods draw types from
 * ListPropertyDefinitionTypes, which filters them through IsPublicFormat. GetAsync maps the key to
 * an internal name and matches it case-insensitively, while ListAsync pages the complete result in
 * memory.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.Models.PropertyDefinitions;
using Dalnonix.Cms.Preview1.Content.ModelMapping;
using System.Linq;

namespace Dalnonix.Cms.Preview1.Content;

internal class InProcessPropertyFormatRepository
    : IPropertyFormatRepository
{
    private const int KeyMaxLength = 255;
    private readonly IPropertyDefinitionTypeRepository _innerRepository;

    public InProcessPropertyFormatRepository(
        IPropertyDefinitionTypeRepository propertyDefinitionTypeRepository)
    {
        _innerRepository = propertyDefinitionTypeRepository
            ?? throw new ArgumentNullException(nameof(propertyDefinitionTypeRepository));
    }

    public Task<IPropertyFormat?> GetAsync(string key, GetPropertyFormatOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        // An empty key or a key longer than 255 characters returns null rather than throwing, and
        // the type list is never read.
        if (key.Length is > KeyMaxLength or 0)
        {
            return Task.FromResult<IPropertyFormat?>(null);
        }

        if ("json".Equals(key, StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult<IPropertyFormat?>(JsonFormat);
        }

        key = PropertyFormatMapper.MapToInternalName(key);
        // Only the first type whose name matches is used. With AllowDeleted set, hidden types are
        // also searched.
        var item = ListPropertyDefinitionTypes(options.AllowDeleted).FirstOrDefault(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase));

        return Task.FromResult<IPropertyFormat?>(item == null ? null : PropertyFormatMapper.MapToPublic(item));
    }

    public Task<IPagedEnumerable<IPropertyFormat>> ListAsync(ListPropertyFormatOptions options, CancellationToken cancellationToken = default)
    {
        Problems.Guard.VerifyListOptions(options, nameof(options));

        // Lists never include hidden types. The json entry is added last, before paging: for
        // example, 3 public types give 4 items, with json as the fourth.
        var items = new List<IPropertyFormat>(ListPropertyDefinitionTypes(allowDeleted: false).Select(pdt => PropertyFormatMapper.MapToPublic(pdt)))
        {
            JsonFormat
        };
        return Task.FromResult(items.SlicePage(options));
    }

    private IEnumerable<PropertyDefinitionType> ListPropertyDefinitionTypes(bool allowDeleted)
        => _innerRepository.List().Where(x => IsPublicFormat(x, allowDeleted));

    private static bool IsPublicFormat(PropertyDefinitionType type, bool allowDeleted)
    {
        if (type.Hidden && !allowDeleted)
        {
            // hide deleted formats by default
            return false;
        }

        if (type is BlockPropertyDefinitionType)
        {
            // Block types are not property formats
            return false;
        }

        // A type is excluded when its mapped public format is null, empty or exactly "json". The
        // json entry therefore comes only from JsonFormat and never appears twice.
        var format = ContentTypePropertyMapper.MapToPublicType(type).Format;
        return !(string.IsNullOrEmpty(format) || format == "json");
    }

    /// <summary>
    /// One shared read-only instance with an array data type. GetAsync and ListAsync both return it
    /// as is.
    /// </summary>
    private static readonly IPropertyFormat JsonFormat
        = new PropertyFormat("json", PropertyDataType.Array).AsReadOnly();

}
