/*
 * Checks game rules against live objects after the Small Office level is chosen from the menu. It
 * places a guard and asks what it sees, then checks which tiles are open, how far apart tiles are,
 * how the entity factory finds prefabs, and how JSON is formatted.
 */
using UnityEngine;
using Xunit;

public class RulesTests : Play {
	[Fact]
	public void SightNeedsTheConeTheRangeAndNoWallBetween() {
		Choose("Small Office");
		Run("click 5 3", "press Guard");
		Guard guard = At(5, 3).guard;
		Assert.True(guard.CanSeeLocation(At(6, 3)));
		Assert.True(guard.CanSeeLocation(At(5, 4)));
		Assert.False(guard.CanSeeLocation(At(5, 5)));
		Assert.True(guard.CanSeeLocation(At(5, 5), true));
		Assert.False(guard.CanSeeLocation(At(8, 3), true));
		Assert.False(guard.CanSeeLocation(At(6, 6), true));
		Assert.True(guard.CanSeeLocation(At(7, 4)));

		// Direction wraps by whole turns: 450 − 360 = 90 and −190 + 360 = 170. Once the guard
		// faces 90, (5,5) is seen without the second argument.
		guard.Direction = 450;
		Assert.Equal(90f, guard.Direction);
		Assert.True(guard.CanSeeLocation(At(5, 5)));
		guard.Direction = -190;
		Assert.Equal(170f, guard.Direction);
	}

	[Fact]
	public void OnlyAnEmptyFloorTileIsOpenAndTheBottomRowHasNothingBelow() {
		Choose("Small Office");
		Assert.True(At(3, 3).Open);
		Assert.False(At(0, 3).Open || At(7, 3).Open || At(11, 2).Open);
		Assert.Null(At(3, 0).Down);
		// Subtracting tiles gives 7 here, the same as |1 − 4| + |1 − 5| = 3 + 4.
		Assert.Equal(7, At(1, 1) - At(4, 5));
		Run("click 3 1", "press Guard");
		Assert.False(At(3, 1).Open);
		Assert.Contains("[Terminal] (disabled)", Run("click 3 2", "show"));
	}

	[Fact]
	public void ThePrefabIsFoundByItsExactType() {
		Choose("Small Office");
		Assert.Equal(typeof(Guard), EntityFactory.instance.GetPrefab<Guard>().GetType());
		Assert.Null(EntityFactory.instance.GetPrefab<Structure>());
		// The failed lookup logs exactly one error, so the count is reset afterwards because
		// Dispose fails any test that ends with errors.
		Assert.Equal(1, Debug.errors);
		Debug.errors = 0;
	}

	[Fact]
	public void FormattedJsonLeavesQuotedTextAlone() {
		string json = "{\"a\":[1,{\"b\":\"x, {y}: \\\"z\\\"\"}]}";
		// Carriage returns are removed so the expected text holds whatever the platform's line
		// ending is.
		string formatted = JsonHelper.FormatJson(json).Replace("\r", "");
		Assert.Equal("{\n    \"a\": [\n        1,\n        {\n            \"b\": \"x, {y}: \\\"z\\\"\"\n        }\n    ]\n}", formatted);
	}
}
