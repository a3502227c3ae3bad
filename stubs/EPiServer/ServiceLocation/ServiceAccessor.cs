// Stands in for the EPiServer host: a delegate that hands out a service from the in-memory container.
namespace EPiServer.ServiceLocation;

/// <summary>Returns the current instance of a service.</summary>
public delegate T ServiceAccessor<out T>();
