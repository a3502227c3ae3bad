// Stands in for the EPiServer host: visitor groups, stored in memory.
namespace EPiServer.Personalization.VisitorGroups;

/// <summary>A named group of visitors.</summary>
public class VisitorGroup
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>Visitor groups by ID.</summary>
public interface IVisitorGroupRepository
{
    VisitorGroup? Load(Guid id);
    IEnumerable<VisitorGroup> List();
    void Save(VisitorGroup visitorGroup);
}

internal sealed class VisitorGroupRepository : IVisitorGroupRepository
{
    private readonly Dictionary<Guid, VisitorGroup> _groups = [];

    public VisitorGroup? Load(Guid id) => _groups.GetValueOrDefault(id);

    public IEnumerable<VisitorGroup> List() => _groups.Values.ToList();

    public void Save(VisitorGroup visitorGroup)
    {
        if (visitorGroup.Id == Guid.Empty) visitorGroup.Id = Guid.NewGuid();
        _groups[visitorGroup.Id] = visitorGroup;
    }
}
