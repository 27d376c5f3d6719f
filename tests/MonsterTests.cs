/*
 * Plays stage 1 to check its layout, its monster guns, the player's rockets and upgrades, and that
 * clearing it leads to the snake stage. Several tests first call Play.Clear and then add their own
 * monster.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace MonstersShootinMonsters
{
	public class MonsterTests
	{
		[Fact]
		public void AMonsterStageLaysItsMonstersWhoseGunsFireAtThePlayer()
		{
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					// Stage 1 must have 4 small, 2 medium and 1 large monster. Each medium and
					// large one has exactly one ring and one gun and stands at least 600 from the
					// player.
					Assert.Equal(4, game.sprites.FindAll(s => s.B == Behavior.msmall).Count);
					foreach (MSprite m in game.sprites.FindAll(s => s.B == Behavior.mmedium || s.B == Behavior.mlarge))
					{
						Behavior ring = m.B == Behavior.mmedium ? Behavior.mmring : Behavior.mlring;
						Behavior gun = m.B == Behavior.mmedium ? Behavior.mmgun : Behavior.mlgun;
						Assert.Single(game.sprites, s => s.P == m && s.B == ring);
						Assert.Single(game.sprites, s => s.P == m && s.B == gun);
						Assert.True((m.L - game.player.L).Length() >= 600f);
					}
					Assert.Equal(3, game.sprites.FindAll(s => s.B == Behavior.mmedium || s.B == Behavior.mlarge).Count);
				}
				MSprite shot = game.sprites.Find(s => s.B == Behavior.mshot);
				if (shot == null)
					return false;
				Vector2 to = game.player.L - shot.L;
				to.Normalize();
				// Dividing V by 8 undoes Fire's speed of 8. The shot must then point at the player
				// within about 8 degrees.
				Assert.True(Vector2.Dot(to, shot.V / 8f) > 0.99f);
				return true;
			});
		}
		
		[Fact]
		public void ARocketExplodesOnAMonsterAndTheExplosionKillsIt()
		{
			MSprite big = null;
			float grown = 0f;
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					Play.Clear(game);
					game.rockets = 1;
					big = game.Add(null, Behavior.mlarge, game.player.L + new Vector2(500, 0), 20, 0f, Vector2.Zero, Color.White);
				}
				// The stick fires only while the single rocket remains, so no plain shot should
				// ever appear.
				pad.Axis(VirtualGamePad.RightX, game.rockets > 0 ? 32767 : 0);
				Assert.DoesNotContain(game.sprites, s => s.B == Behavior.pshot);
				MSprite boom = game.sprites.Find(s => s.B == Behavior.pexplosion);
				if (boom != null)
					grown = Math.Max(grown, boom.S);
				if (game.sprites.Contains(big))
					return false;
				// The explosion started at S 0.1 in Explode, so this checks that it grew.
				Assert.True(grown > 0.5f);
				Assert.Equal(7, game.score);
				return true;
			});
		}
		
		[Fact]
		public void AnUpgradeTakenByThePlayerTurnsItsShotsToRockets()
		{
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					Play.Clear(game);
					game.Add(null, Behavior.mlarge, game.player.L + new Vector2(300, 0), 1, 0f, Vector2.Zero, Color.White);
				}
				pad.Axis(VirtualGamePad.RightX, 32767);
				bool upgrade = game.sprites.Exists(s => s.B == Behavior.upgrade);
				// While an upgrade lies on the floor, the left stick is pushed right. Picking the
				// upgrade up trashes it and adds 10 rockets.
				pad.Axis(VirtualGamePad.LeftX, upgrade ? 32767 : 0);
				if (game.rockets == 0)
				{
					Assert.DoesNotContain(game.sprites, s => s.B == Behavior.procket);
					return false;
				}
				Assert.False(upgrade);
				// The callback returns true once a rocket has been fired from the 10.
				return game.rockets < 10 && game.sprites.Exists(s => s.B == Behavior.procket);
			});
		}
		
		[Fact]
		public void ClearingStageOneStartsTheSnakeStageOnItsOwnFloor()
		{
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					foreach (MSprite s in game.sprites)
						if (s.isamonster) s.HP = 0;
					return false;
				}
				Assert.Equal(2, game.stage);
				// The score 4 × 1 + 2 × 3 + 7 counts stage 1's small, medium and large groups.
				Assert.Equal(4 * 1 + 2 * 3 + 7, game.score);
				Assert.Contains(game.sprites, s => s.B == Behavior.mstile);
				Assert.DoesNotContain(game.sprites, s => s.B == Behavior.btile || s.B == Behavior.msmall);
				Assert.Contains(game.sprites, s => s.B == Behavior.mshead);
				return true;
			});
		}
	}
}
