/*
 * Converts category properties between the host's CategoryList and a public list of integer
 * category IDs. It builds a new CategoryList on the way in and copies the IDs into a new list on
 * the way out.
 */
using EPiServer.Core;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class CategoryConverter : PropertyConverter<PropertyCategory, CategoryList, IList<int>>
{
    public override CategoryList GetInternalValue(PropertyCategory propertyData, PropertyMappingContext context)
    {
        return propertyData.Category;
    }

    public override void SetInternalValue(PropertyCategory propertyData, CategoryList internalValue)
    {
        propertyData.Category = internalValue;
    }

    public override CategoryList ToInternal(IList<int> publicValue, PropertyMappingContext mappingContext)
    {
        return new CategoryList(publicValue);
    }

    public override IList<int> ToPublic(CategoryList internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue.ToList();
    }
}
