// Stands in for the EPiServer host: measures how far apart two types are; no state.
namespace EPiServer.Framework.TypeScanner;

/// <summary>Relates types by inheritance.</summary>
public class TypeRelater
{
    /// <summary>
    /// Steps up the base classes of type until baseType (0 for the type itself or its nullable form); a
    /// base interface counts as one step past object; int.MaxValue when type is no baseType.
    /// </summary>
    public int GetDistance(Type baseType, Type type)
    {
        if (Nullable.GetUnderlyingType(baseType) == type) return 0;
        var distance = 0;
        for (var current = type; current is not null; current = current.BaseType, distance++)
        {
            if (current == baseType) return distance;
        }
        return baseType.IsAssignableFrom(type) ? distance : int.MaxValue;
    }
}
