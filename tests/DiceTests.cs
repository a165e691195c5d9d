/*
 * Checks that a thrown 20 in Dice.rollBattle is a fumble at a low value but only a failure with a
 * confirm throw at a high one.
 */
using Xunit;
using Random = UnityEngine.Random;

public class DiceTests
{
	[Fact]
	public void BattleFumbleNeedsConfirmation()
	{
		Random.seed = Rolls.SeedFor(20);
		var fumble = Dice.rollBattle(-5, 0);
		Assert.Equal(20, fumble.roll);
		Assert.True(fumble.isBadFail);

		Random.seed = Rolls.SeedFor(20);
		var saved = Dice.rollBattle(30, 0);
		Assert.Equal(Dice.RollResult.failure, saved.res);
		Assert.InRange(saved.confirm, 1, 20);
	}
}
