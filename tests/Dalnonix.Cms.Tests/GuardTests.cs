/*
 * Pins the inclusive bounds that Guard.VerifyListOptions enforces: PageIndex from 0 to 10000 and
 * PageSize from 1 to 10000. Both limits pass, and one step outside either throws
 * ArgumentOutOfRangeException with a DataAnnotations range message.
 */
using Dalnonix.Cms.Preview1;
using Dalnonix.Cms.Problems;

namespace Dalnonix.Cms.Tests;

public class GuardTests
{
	[Fact]
	public void List_options_must_stay_within_the_inclusive_bounds()
	{
		Guard.VerifyListOptions(new ListOptions { PageIndex = 0, PageSize = 1 });
		Guard.VerifyListOptions(new ListOptions { PageIndex = 10_000, PageSize = 10_000 });

		// Each failing case sets one field, and the other keeps its default, which must itself be
		// in range.
		var index = Assert.Throws<ArgumentOutOfRangeException>(() => Guard.VerifyListOptions(new ListOptions { PageIndex = -1 }));
		Assert.StartsWith("The field PageIndex must be between 0 and 10000.", index.Message);
		Assert.Throws<ArgumentOutOfRangeException>(() => Guard.VerifyListOptions(new ListOptions { PageIndex = 10_001 }));
		var size = Assert.Throws<ArgumentOutOfRangeException>(() => Guard.VerifyListOptions(new ListOptions { PageSize = 0 }));
		Assert.StartsWith("The field PageSize must be between 1 and 10000.", size.Message);
		Assert.Throws<ArgumentOutOfRangeException>(() => Guard.VerifyListOptions(new ListOptions { PageSize = 10_001 }));
	}
}
