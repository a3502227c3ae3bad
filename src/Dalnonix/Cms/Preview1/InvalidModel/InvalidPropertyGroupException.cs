namespace Dalnonix.Cms.Preview1.InvalidModel;

/// <summary>Thrown when a property names a property group that does not exist.</summary>
public class InvalidPropertyGroupException(string message) : InvalidModelException(message);
