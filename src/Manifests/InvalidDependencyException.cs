/*
 * Carries one or more dependency messages. Details is filled even when only a single message was
 * given.
 */
namespace Dalnonix.Cms.Preview1.Content.Manifests;

internal sealed class InvalidDependencyException : InvalidOperationException
{
    public InvalidDependencyException(string message) : this(message, new[] { message })
    {
    }
    
    public InvalidDependencyException(string message, IEnumerable<string> details): base(message)
    {
        Details = details.ToArray();
    }

    public IEnumerable<string> Details { get; }
}
