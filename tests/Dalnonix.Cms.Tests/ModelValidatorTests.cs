/*
 * Checks that ModelValidator.Validate applies DataAnnotations through nested objects, dictionary
 * values and list items. It also checks that the repositories validate keys before anything is
 * stored.
 */
using System.ComponentModel.DataAnnotations;
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Preview1.Content;
using Dalnonix.Cms.Preview1.Content.Models;

namespace Dalnonix.Cms.Tests;

public class ModelValidatorTests
{
	private sealed class Address
	{
		[Required]
		public string? City { get; set; }
	}

	private sealed class Person
	{
		[Required]
		public string? Name { get; set; }

		/// <summary>
		/// Defaults to a valid address, so a bare Person fails only on Name.
		/// </summary>
		public Address Home { get; set; } = new() { City = "Lund" };

		public Dictionary<string, Address> Others { get; set; } = [];

		public List<Address> Previous { get; set; } = [];
	}

	[Fact]
	public void Errors_are_named_by_nested_dictionary_and_list_paths_under_the_prefix()
	{
		var person = new Person
		{
			Home = new Address(),
			Others = { ["work"] = new Address() },
			Previous = [new Address { City = "Malmö" }, new Address()],
		};

		// Nested members are joined with dots, and dictionary keys and list indexes go in
		// brackets, all under the given prefix. Previous[0] is valid and gives no error.
		var exception = Assert.Throws<InvalidModelException>(() => ModelValidator.Validate(person, memberPrefix: "person"));

		// With more than one error the message is the generic one. With a single error it is that
		// error's text.
		Assert.Equal(ModelValidator.GenericExceptionMessage, exception.Message);
		Assert.Same(person, exception.Model);
		Assert.Equal(
			["person.Home.City", "person.Name", "person.Others[work].City", "person.Previous[1].City"],
			exception.Errors.Keys.Order());
	}

	[Fact]
	public void A_single_error_is_the_message_and_a_valid_model_passes()
	{
		var exception = Assert.Throws<InvalidModelException>(() => ModelValidator.Validate(new Person()));

		Assert.Equal("The Name field is required.", exception.Message);
		Assert.Equal(["The Name field is required."], exception.Errors["Name"]);
		ModelValidator.Validate(new Person { Name = "Ann" });
	}

	[Fact]
	public async Task Empty_and_overlong_keys_are_refused_before_anything_is_stored()
	{
		using var host = new Host();
		var groups = host.Get<IPropertyGroupRepository>();
		var types = host.Get<IContentTypeRepository>();
		var workspaces = host.Get<IWorkspaceRepository>();
		// Counts groups, types and workspaces, so the final assertion can show that no refused
		// create stored anything.
		async Task<string> Counts() =>
			$"{(await groups.ListAsync(new())).Count()} {(await types.ListAsync()).Count()} {(await workspaces.ListAsync(new())).Count()}";
		var before = await Counts();

		async Task Refused(Func<Task> create) =>
			Assert.Equal(["Key"], (await Assert.ThrowsAsync<InvalidModelException>(create)).Errors.Keys);
		// Empty keys, 101-character group keys and 256-character type and workspace keys are each
		// refused with one error under Key.
		await Refused(() => groups.CreateAsync(new PropertyGroup(""), new()));
		await Refused(() => groups.CreateAsync(new PropertyGroup(new string('k', 101)), new()));
		await Refused(() => types.CreateAsync(new ContentType("", (ContentBaseType)"page"), new()));
		await Refused(() => types.CreateAsync(new ContentType(new string('k', 256), (ContentBaseType)"page"), new()));
		await Refused(() => workspaces.CreateAsync(new Workspace(""), new()));
		await Refused(() => workspaces.CreateAsync(new Workspace(new string('k', 256)), new()));

		Assert.Equal(before, await Counts());
	}
}
