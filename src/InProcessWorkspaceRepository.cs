/*
 * Adapts a ProjectRepository to IWorkspaceRepository. Each workspace is stored as a project under
 * the workspace key, and WorkspaceMapper converts between the two in both directions. Reads go
 * through GetAsync, which treats empty or over-long keys as absent instead of querying. Create and
 * update validate the model, save the project, then read it back through GetAsync. Every call runs
 * synchronously and returns a completed task; the cancellation token is only passed along.
 */
using EPiServer;
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Preview1.Content.ModelMapping;
using Dalnonix.Cms.Preview1.Content.Models;
using Dalnonix.Cms.Problems;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;

#nullable disable

namespace Dalnonix.Cms.Preview1.Content
{
    internal class InProcessWorkspaceRepository : IWorkspaceRepository
    {
        /// <summary>
        /// GetAsync and DeleteAsync treat keys that are longer than this, or empty, as not found,
        /// without consulting the repository.
        /// </summary>
        private const int KeyMaxLength = 255;
        private readonly ProjectRepository _epiRepository;

        public InProcessWorkspaceRepository(ProjectRepository epiRepository)
        {
            _epiRepository = epiRepository;
        }

        public Task<IWorkspace> GetAsync(string key, GetWorkspaceOptions options, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(key);
            ArgumentNullException.ThrowIfNull(options);

            // An out-of-range key yields null instead of an exception, so callers get the same
            // result as for a missing workspace.
            if (key.Length > KeyMaxLength || key.Length == 0)
            {
                return Task.FromResult<IWorkspace>(null);
            }

            var epiProject = _epiRepository.Get(key);

            if (epiProject is null)
            {
                return Task.FromResult<IWorkspace>(null);
            }

            return Task.FromResult(WorkspaceMapper.MapToPublic(epiProject));
        }

        public Task<IPagedEnumerable<IWorkspace>> ListAsync(ListWorkspaceOptions options, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(options);
            Guard.VerifyListOptions(options);

            // Turns the zero-based page index into an item offset: with PageIndex 2 and PageSize
            // 20 it skips 40 projects and takes 20; count receives the total used for paging
            // metadata.
            var epiProjects = _epiRepository.List(null, options.PageIndex * options.PageSize, options.PageSize, out var count);
            // Select is deferred, so each project is mapped only when the paged result is
            // enumerated.
            var outputModels = epiProjects.Select(WorkspaceMapper.MapToPublic);

            return Task.FromResult(
                PagedEnumerable.Create(outputModels, options.PageIndex, options.PageSize, count));
        }

        public async Task<IWorkspace> CreateAsync(Workspace workspace, CreateWorkspaceOptions options, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(workspace);
            ArgumentNullException.ThrowIfNull(options);

            ModelValidator.Validate(workspace);

            // Creation never replaces an existing project: a stored project with the same key
            // makes it fail with a conflict.
            if (_epiRepository.Get(workspace.Key) is not null)
            {
                throw new ConflictingResourceException($"A workspace with the key '{workspace.Key}' already exists.");
            }

            var project = WorkspaceMapper.MapToInternal(workspace);

            _epiRepository.Save(project);

            // Reading back through GetAsync means the result is mapped from the stored project
            // rather than echoed from the input.
            return await GetAsync(workspace.Key, GetWorkspaceOptions.Default, cancellationToken);
        }

        public async Task<IWorkspace> UpdateAsync(Workspace workspace, UpdateWorkspaceOptions options, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(workspace);
            ArgumentNullException.ThrowIfNull(options);

            ModelValidator.Validate(workspace);

            // Either yields a project to save or throws, depending on whether the key exists and
            // on AllowCreate.
            var project = ProjectBeingCreatedOrUpdated(workspace, options);

            _epiRepository.Save(project);

            return await GetAsync(workspace.Key, GetWorkspaceOptions.Default, cancellationToken);
        }

        /// <summary>
        /// Returns a writable clone of the stored project with the input written into it, or a new
        /// project when none exists and creation is allowed.
        /// </summary>
        private Project ProjectBeingCreatedOrUpdated(Workspace workspace, UpdateWorkspaceOptions options)
        {
            // Changes go to a writable clone, so the object returned by Get is not modified.
            Project project = _epiRepository.Get(workspace.Key)?.CreateWritableClone();

            if (project is null)
            {
                if (!options.AllowCreate)
                    throw new ResourceNotFoundException($"No workspace with the key '{workspace.Key}' could be found.");

                // A non-default LastModified means the caller expected an existing workspace to
                // verify against, so a missing one is reported instead of silently created.
                if (workspace.LastModified != DateTimeOffset.MinValue)
                    throw new ResourceNotFoundException($"No workspace with the key '{workspace.Key}' could be found. No new resource was created as a timestamp for verification was provided.");

                return WorkspaceMapper.MapToInternal(workspace);
            }

            // ThrowIfOutdated receives the caller's LastModified and the stored save time, and its
            // outcome decides whether the update may overwrite the stored project.
            OutdatedResourceException.ThrowIfOutdated(
                workspace.LastModified,
                project.Saved.ToTimeStamp(),
                $"The workspace '{workspace.Key}' has been updated since the provided workspace was retrieved and will therefore not be modified."
            );

            // This overload writes the workspace's values into the existing clone instead of
            // building a new project.
            WorkspaceMapper.MapToInternal(workspace, project);

            return project;
        }

        public async Task<IWorkspace> DeleteAsync(string key, DeleteWorkspaceOptions options, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(key);
            ArgumentNullException.ThrowIfNull(options);

            if (key.Length > KeyMaxLength || key.Length == 0)
            {
                return null;
            }

            // Fetched before deletion so it can be returned, and so a missing key returns null
            // without calling Delete.
            var existingWorkspace = await GetAsync(key, GetWorkspaceOptions.Default, cancellationToken);

            if (existingWorkspace is null)
            {
                return null;
            }

            _epiRepository.Delete(key);

            return existingWorkspace;
        }
    }
}
