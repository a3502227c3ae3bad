using Dalnonix.Cms.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// A fresh host as the host's code builds it: the EPiServer stand-in's services, then the add-on's.
/// </summary>
internal sealed class Host : IDisposable
{
	private readonly ServiceProvider _provider = new ServiceCollection()
		.AddEPiServerStandIn()
		.AddDalnonixCmsContentOnEPiServerPreview1()
		.BuildServiceProvider();

	public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

	public void Dispose() => _provider.Dispose();
}
