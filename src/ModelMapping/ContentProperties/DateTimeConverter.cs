/*
 * Converts date properties between the host's nullable DateTime and the public nullable
 * DateTimeOffset. Writes are range-checked against the storage limits and normalized to UTC, and a
 * null value passes through unchanged in both directions.
 */
using EPiServer.Data;
using Dalnonix.Cms.Preview1.Content.Models;
using System;

namespace Dalnonix.Cms.Preview1.Content.ModelMapping.ContentProperties;

internal class DateTimeConverter : PropertyConverter<EPiServer.Core.PropertyDate, DateTime?, DateTimeOffset?>
{
    /// <summary>
    /// Both limits are built with a zero offset, so the range check below compares instants in UTC.
    /// </summary>
    private static readonly DateTimeOffset DateTimeMin = new(EPiServer.Data.DateTimeConverter.MinValue, TimeSpan.Zero);
    private static readonly DateTimeOffset DateTimeMax = new(EPiServer.Data.DateTimeConverter.MaxValue, TimeSpan.Zero);

    public override DateTime? GetInternalValue(EPiServer.Core.PropertyDate propertyData, PropertyMappingContext context)
    {
        return propertyData.Date;
    }

    public override void SetInternalValue(EPiServer.Core.PropertyDate propertyData, DateTime? internalValue)
    {
        propertyData.Date = internalValue;
    }

    public override DateTime? ToInternal(DateTimeOffset? publicValue, PropertyMappingContext mappingContext)
    {
        if (publicValue.HasValue)
        {
            var dateTimeOffset = publicValue.Value;
            // DateTimeOffset comparison uses the UTC instant, so the value's own offset does not
            // affect the range check.
            if (dateTimeOffset < DateTimeMin || dateTimeOffset > DateTimeMax)
            {
                throw new InvalidModelException($"DateTime properties must be between '{DateTimeMin:O}' and '{DateTimeMax:O}'.", mappingContext.Key);
            }

            // The offset is dropped and the time shifted to UTC; for example, 14:00 at +02:00 is
            // stored as 12:00 with Kind Utc.
            return dateTimeOffset.UtcDateTime;
        }

        return null;
    }

    public override DateTimeOffset? ToPublic(DateTime? internalValue, PropertyMappingContext mappingContext)
    {
        if (!internalValue.HasValue)
        {
            return null;
        }

        return internalValue.Value.ToTimeStamp();
    }
}
