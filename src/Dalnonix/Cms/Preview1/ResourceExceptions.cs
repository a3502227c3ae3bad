namespace Dalnonix.Cms.Preview1;

/// <summary>Thrown when a resource the request needs does not exist.</summary>
public class ResourceNotFoundException(string message) : Exception(message);

/// <summary>Thrown when a resource with the same key already exists.</summary>
public class ConflictingResourceException(string message) : Exception(message);

/// <summary>Thrown when a resource other resources depend on cannot be changed.</summary>
public class ConflictingDependencyException(string message, Exception? innerException) : Exception(message, innerException);

/// <summary>Thrown when a read-only (system or code-defined) resource would be changed.</summary>
public class RestrictedResourceException(string message) : Exception(message);

/// <summary>Thrown when the caller may not access a resource.</summary>
public class AccessDeniedException(string message) : Exception(message);

/// <summary>Thrown when an operation is not allowed on the resource in its current state.</summary>
public class InvalidResourceOperationException : Exception
{
	public InvalidResourceOperationException(string message) : base(message)
	{
	}

	public InvalidResourceOperationException(string message, Exception? innerException) : base(message, innerException)
	{
	}
}

/// <summary>Thrown when changes would lose stored data unless the caller accepts that.</summary>
public class BreakingChangesException(string message, Exception? innerException) : Exception(message, innerException);

/// <summary>Thrown when a resource changed after the caller read it.</summary>
public class OutdatedResourceException(string message) : Exception(message)
{
	/// <summary>
	/// Throws when the two timestamps differ; milliseconds are ignored.
	/// </summary>
	public static void ThrowIfOutdated(DateTimeOffset provided, DateTimeOffset current, string message)
	{
		if (provided.TruncateMilliseconds() != current.TruncateMilliseconds())
			throw new OutdatedResourceException(message);
	}
}
