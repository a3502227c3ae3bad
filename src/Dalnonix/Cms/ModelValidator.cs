/*
 * Validates an object graph with DataAnnotations attributes, descending into reference-type
 * properties, dictionary values and enumerable items. It collects ValidationResults whose member
 * names carry the path from the root. Validate then turns these into a ModelErrorDictionary and
 * throws InvalidModelException. A reference-based visited set ends cycles and stops an object from
 * being validated twice.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text.Json;
using Dalnonix.Cms.Preview1;

namespace Dalnonix.Cms;

/// <summary>
/// Utility to validate models.
/// </summary>
internal sealed class ModelValidator
{
	/// <summary>
	/// Used as the exception message whenever there is more than one result.
	/// </summary>
	internal const string GenericExceptionMessage = "The provided model contained multiple issues.";

	/// <summary>
	/// Validates the model by the validation rules set by the model attributes.
	/// </summary>
	/// <param name="model">The instance to validate.</param>
	/// <param name="serviceProvider">A service provider instance to resolve any injectable parameters in result objects.</param>
	/// <param name="memberPrefix">An optional member name prefix to validate in predictive manner.</param>
	/// <exception cref="InvalidModelException">Thrown in case the model fails validation.</exception>
	public static void Validate(object model, IServiceProvider? serviceProvider = null, string memberPrefix = "")
	{
		// When there is exactly one result, its own message becomes the exception message.
		if (!TryValidate(model, out var results, serviceProvider))
			throw new InvalidModelException(results.Count == 1 ? results[0].ErrorMessage! : GenericExceptionMessage)
			{
				Model = model,
				Errors = ToErrors(results, memberPrefix)
			};
	}

	public static bool TryValidate(
		object model,
		out List<ValidationResult> results,
		IServiceProvider? serviceProvider = null)
	{
		results = new List<ValidationResult>();
		// Reference equality ensures that distinct objects which compare equal are each validated,
		// and that cycles end.
		return TryValidateRecursive(model, results, new HashSet<object>(ReferenceEqualityComparer.Instance), serviceProvider);
	}

	/// <summary>
	/// Types whose properties are not treated as model members, so recursion stops at them.
	/// </summary>
	private static readonly HashSet<Type> NonRecursiveTypes =
		[
			typeof(string),
			typeof(Type),
			typeof(Uri),
			typeof(JsonElement),
			typeof(Preview1.Content.Models.ContentPropertyDictionary)
		];

	private static bool TryValidateRecursive(
		object model,
		List<ValidationResult> results,
		HashSet<object> visited,
		IServiceProvider? serviceProvider)
	{
		// A revisited object counts as valid, so its errors appear only under the path where it
		// was first reached.
		if (visited.Contains(model))
			return true;

		visited.Add(model);

		bool isValid = TryValidateProperties(model, results, serviceProvider);

		// Indexers are skipped because reading them needs arguments.
		foreach (var property in model.GetType().GetProperties().Where(prop => prop.CanRead && prop.GetIndexParameters().Length == 0))
		{
			// The declared type is checked here, and the runtime type of the value is checked
			// below.
			if (NonRecursiveTypes.Contains(property.PropertyType) || property.PropertyType.IsValueType)
				continue;

			var value = GetPropertyValue(model, property.Name);
			if (value is null || NonRecursiveTypes.Contains(value.GetType()))
				continue;

			// Dictionaries are tested before IEnumerable because they are enumerable too, and the
			// key goes into the path, giving names such as Items[en].Title.
			if (value is IDictionary dictionary)
			{
				foreach (DictionaryEntry entry in dictionary)
				{
					if (entry.Value is null || NonRecursiveTypes.Contains(entry.Value.GetType()))
						continue;

					var kvpResults = new List<ValidationResult>();
					if (!TryValidateRecursive(entry.Value, kvpResults, visited, serviceProvider))
					{
						string prefix = $"{property.Name}[{entry.Key}].";
						isValid = false;
						foreach (var result in kvpResults)
						{
							results.Add(new ValidationResult(result.ErrorMessage, result.MemberNames.Select(x => prefix + x)));
						}
					}
				}
			}
			else if (value is IEnumerable enumerable)
			{
				// The index also advances for null or skipped items, so the prefix matches the
				// item's position in the collection.
				int i = 0;
				foreach (var item in enumerable)
				{
					if (item is not null && !NonRecursiveTypes.Contains(item.GetType()))
					{
						var itemResults = new List<ValidationResult>();
						if (!TryValidateRecursive(item, itemResults, visited, serviceProvider))
						{
							string prefix = $"{property.Name}[{i}].";
							isValid = false;
							foreach (var result in itemResults)
							{
								results.Add(new ValidationResult(result.ErrorMessage, result.MemberNames.Select(x => prefix + x)));
							}
						}
					}
					i++;
				}
			}
			else
			{
				// A plain nested object prefixes its names with the property, so Name inside
				// Address becomes Address.Name.
				var nestedResults = new List<ValidationResult>();
				if (!TryValidateRecursive(value, nestedResults, visited, serviceProvider))
				{
					isValid = false;
					foreach (var result in nestedResults)
					{
						results.Add(new ValidationResult(result.ErrorMessage, result.MemberNames.Select(x => property.Name + "." + x)));
					}
				}
			}
		}

		return isValid;
	}

	private static bool TryValidateProperties(object obj, List<ValidationResult> results, IServiceProvider? serviceProvider)
	{
		var context = new ValidationContext(obj, serviceProvider, default);
		// validateAllProperties set to true checks every attribute, not just Required, on the
		// object's own properties.
		return Validator.TryValidateObject(obj, context, results, validateAllProperties: true);
	}

	/// <summary>
	/// Returns null when no public instance property with that name exists in the hierarchy.
	/// </summary>
	private static object? GetPropertyValue(object obj, string propertyName)
	{
		var type = obj.GetType();
		var propertyInfo = GetProperty(type, propertyName);

		return propertyInfo?.GetValue(obj, null);
	}

	/// <summary>
	/// Searching one level at a time finds the most derived declaration first, even when a base
	/// property is hidden under the same name.
	/// </summary>
	private static PropertyInfo? GetProperty(Type? type, string name)
	{
		while (type is not null)
		{
			var propertyInfo = type.GetProperty(name,
												BindingFlags.DeclaredOnly | // Don't search base class members. We can use given Type parameter's full inheritance hierarchy.
												BindingFlags.Instance | // This is a POCO and is never static.
												BindingFlags.Public); // Doesn't make sense to validate a non-public property.
			if (propertyInfo is not null)
			{
				return propertyInfo;
			}
			type = type.BaseType;
		}

		return null;
	}

	private static ModelErrorDictionary ToErrors(IEnumerable<ValidationResult> results, string memberPrefix = "")
	{
		var errors = new ModelErrorDictionary();

		// A prefix such as Content is normalized to Content. before names are joined.
		if (memberPrefix.Length > 0 && !memberPrefix.EndsWith('.'))
		{
			memberPrefix += ".";
		}
		// convert validation results into our business rule "Errors" (which derive from validation but are expressed in a somewhat different way.)
		foreach (var validationResult in results)
		{
			// Results without a message are skipped.
			if (validationResult.ErrorMessage is null)
				continue;

			// A result with no member names is kept only when there is a prefix, and is filed
			// under the prefix without its trailing dot.
			if (!validationResult.MemberNames.Any())
			{
				if (memberPrefix.Length > 0)
				{
					errors.Append(memberPrefix.TrimEnd('.'), validationResult.ErrorMessage);
				}
			}
			else
			{
				foreach (var memberName in validationResult.MemberNames.Select(m => memberPrefix + m))
				{
					errors.Append(memberName, validationResult.ErrorMessage);
				}
			}
		}

		return errors;
	}
}
