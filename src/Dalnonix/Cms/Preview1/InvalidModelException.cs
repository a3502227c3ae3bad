namespace Dalnonix.Cms.Preview1;

/// <summary>
/// Thrown when a model given to the API is invalid; <see cref="Errors"/> names the failing members.
/// </summary>
public class InvalidModelException : Exception
{
	public InvalidModelException(string message) : base(message)
	{
	}

	public InvalidModelException(string message, Exception? innerException) : base(message, innerException)
	{
	}

	/// <summary>
	/// The message is also recorded under <paramref name="memberName"/> in <see cref="Errors"/>.
	/// </summary>
	public InvalidModelException(string message, string? memberName, Exception? innerException = null) : base(message, innerException)
	{
		if (memberName is not null)
			Errors.Append(memberName, message);
	}

	/// <summary>The model that failed, when known.</summary>
	public object? Model { get; init; }

	/// <summary>The error messages by member path.</summary>
	public ModelErrorDictionary Errors { get; init; } = new();
}

/// <summary>Thrown when a content type is missing or cannot be used.</summary>
public class InvalidContentTypeException(string message) : InvalidModelException(message);

/// <summary>Thrown when a content base type is unknown or cannot be changed.</summary>
public class InvalidContentBaseTypeException(string message) : InvalidModelException(message);

/// <summary>Thrown when a property format is unknown or does not fit the property.</summary>
public class InvalidPropertyFormatException(string message) : InvalidModelException(message);
