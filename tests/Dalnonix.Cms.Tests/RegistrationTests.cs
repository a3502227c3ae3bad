/*
 * Checks the service registration extension: calling it a second time leaves the collection size
 * unchanged, and a provider built with ValidateOnBuild resolves each of the nine public Cms
 * services.
 */
using Dalnonix.Cms.DependencyInjection;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Tests;

public class RegistrationTests
{
	[Fact]
	public void Every_public_service_resolves_and_a_second_call_adds_nothing()
	{
		var services = new ServiceCollection().AddEPiServerStandIn().AddDalnonixCmsContentOnEPiServerPreview1();
		var count = services.Count;
		services.AddDalnonixCmsContentOnEPiServerPreview1();
		Assert.Equal(count, services.Count);

		// ValidateOnBuild makes BuildServiceProvider throw when a registered service has
		// dependencies it cannot resolve.
		using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
		Type[] publicServices =
		[
			typeof(IContentRepository), typeof(IContentTypeRepository), typeof(IPropertyGroupRepository),
			typeof(IPropertyFormatRepository), typeof(IWorkspaceRepository), typeof(IWorkspaceItemRepository),
			typeof(IPackageHandler), typeof(IContentSerializer), typeof(IContentTypeResolver),
		];
		Assert.All(publicServices, type => Assert.NotNull(provider.GetRequiredService(type)));
	}
}
