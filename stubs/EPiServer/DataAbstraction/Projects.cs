// Stands in for the EPiServer host: projects and their items, stored in memory.
using System.Globalization;
using EPiServer.Core;
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

/// <summary>Instances the repository hands out are read-only; their setters throw until cloned.</summary>
public abstract class ProjectData
{
    private bool _readOnly;

    internal T ReadOnlyCopy<T>() where T : ProjectData
    {
        var copy = (T)MemberwiseClone();
        copy._readOnly = true;
        return copy;
    }

    private protected T WritableClone<T>() where T : ProjectData
    {
        var copy = (T)MemberwiseClone();
        copy._readOnly = false;
        return copy;
    }

    private protected T Set<T>(T value) =>
        _readOnly ? throw new NotSupportedException("The instance is read-only; change a writable clone.") : value;
}

/// <summary>A named set of content versions worked on together.</summary>
public class Project(string alias) : ProjectData
{
    private string? _name, _source;

    public int ID { get; internal set; }
    public string Alias { get; } = alias;
    public string? Name { get => _name; set => _name = Set(value); }
    public string? Source { get => _source; set => _source = Set(value); }
    public DateTime Created { get; internal set; }
    public string? CreatedBy { get; internal set; }
    public DateTime Saved { get; internal set; }

    public Project CreateWritableClone() => WritableClone<Project>();
}

/// <summary>One content version in a project.</summary>
public class ProjectItem : ProjectData
{
    private int _projectID;
    private ContentReference _contentLink = ContentReference.EmptyReference;
    private CultureInfo _language = CultureInfo.InvariantCulture;
    private string? _category;

    public int ID { get; internal set; }
    public int ProjectID { get => _projectID; set => _projectID = Set(value); }
    public ContentReference ContentLink { get => _contentLink; set => _contentLink = Set(value); }
    public CultureInfo Language { get => _language; set => _language = Set(value); }
    public string? Category { get => _category; set => _category = Set(value); }

    public ProjectItem CreateWritableClone() => WritableClone<ProjectItem>();
}

/// <summary>
/// Projects by ID, also found by alias (ignoring case); items by ID. Saves store read-only copies and
/// assign IDs and stamps.
/// </summary>
public class ProjectRepository
{
    private readonly Dictionary<int, Project> _projects = [];
    private readonly Dictionary<int, ProjectItem> _items = [];
    private readonly PrincipalAccessor _principal;
    private int _lastProjectID, _lastItemID;

    internal ProjectRepository(PrincipalAccessor principal) => _principal = principal;

    public Project? Get(int id) => _projects.GetValueOrDefault(id);

    public Project? Get(string alias) =>
        _projects.Values.FirstOrDefault(p => p.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase));

    /// <summary>Projects in ID order that pass the filter, one page of them.</summary>
    public IEnumerable<Project> List(Func<Project, bool>? filter, int startIndex, int maxRows, out int totalCount)
    {
        var projects = _projects.Values.Where(p => filter?.Invoke(p) ?? true).OrderBy(p => p.ID).ToList();
        totalCount = projects.Count;
        return projects.Skip(startIndex).Take(maxRows).ToList();
    }

    /// <summary>
    /// Saves and deletes in this stub raise no events for projects or their items, unlike
    /// EPiServer's ProjectRepository, which raises events such as ProjectSaved.
    /// </summary>
    public void Save(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var now = DateTime.UtcNow;
        if (project.ID == 0)
        {
            project.ID = ++_lastProjectID;
            project.Created = now;
            project.CreatedBy = _principal.UserName;
        }
        project.Saved = now;
        _projects[project.ID] = project.ReadOnlyCopy<Project>();
    }

    /// <summary>Deletes the project with the alias and its items.</summary>
    public void Delete(string alias)
    {
        if (Get(alias) is not { } project) return;
        _projects.Remove(project.ID);
        foreach (var item in _items.Values.Where(i => i.ProjectID == project.ID).ToList()) _items.Remove(item.ID);
    }

    /// <summary>The items that hold one of the content versions.</summary>
    public IEnumerable<ProjectItem> GetItems(IEnumerable<ContentReference> contentLinks)
    {
        var links = contentLinks.ToList();
        return _items.Values.Where(i => links.Contains(i.ContentLink)).OrderBy(i => i.ID).ToList();
    }

    public IEnumerable<ProjectItem> ListItems(int projectID, CultureInfo? language, int skipTo, int pageSize, out int totalCount)
    {
        var items = _items.Values
            .Where(i => i.ProjectID == projectID && (language is null || i.Language.Name.Equals(language.Name, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(i => i.ID)
            .ToList();
        totalCount = items.Count;
        return items.Skip(skipTo).Take(pageSize).ToList();
    }

    public void SaveItems(IEnumerable<ProjectItem> items)
    {
        foreach (var item in items)
        {
            if (item.ID == 0) item.ID = ++_lastItemID;
            _items[item.ID] = item.ReadOnlyCopy<ProjectItem>();
        }
    }

    public void DeleteItems(IEnumerable<int> ids)
    {
        foreach (var id in ids) _items.Remove(id);
    }
}
