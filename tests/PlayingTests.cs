/*
 * Puts stage 1 through Play.Stage with its monsters cleared and checks three kinds of play:
 * walking with the left stick, shooting with the right, and dying on contact. Each lambda runs
 * once per frame after the game's update, returns true to end the run, and fails the test by
 * throwing from an assert.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace MonstersShootinMonsters
{
	public class PlayingTests
	{
		[Fact]
		public void LeftStickWalksAndTurnsThePlayerUntilAWallStopsIt()
		{
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
					Play.Clear(game);
				// The stick is held fully left on every frame, so the player keeps pushing into
				// the wall after reaching it.
				pad.Axis(VirtualGamePad.LeftX, -32768);
				if (frame == 20)
				{
					Assert.True(game.player.L.X < Game1.inmax / 2 + Game1.inmin / 2 - 100);
					Assert.InRange(game.player.R, -MathHelper.PiOver2 - 0.1f, -MathHelper.PiOver2 + 0.1f);
					Assert.True(game.legs.HP < 3 && game.legs.T == game.legframes[game.legs.HP]);
				}
				// This is checked on every frame: the player's left edge, 44 units from its
				// centre, never passes inmin.
				Assert.True(game.player.L.X - 44f >= Game1.inmin);
				// The run ends only on frame 200, and only if the player is within 8 units of the
				// wall by then; otherwise later frames return false until Play's 3000-frame limit
				// fails the run.
				return frame == 200 && game.player.L.X - 44f < Game1.inmin + 8f;
			});
		}
		
		[Fact]
		public void RightStickShootsAnMsmallDeadForItsTreasure()
		{
			MSprite target = null;
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					Play.Clear(game);
					target = game.Add(null, Behavior.msmall, game.player.L + new Vector2(300, 0), 3, 0f, Vector2.Zero, Color.White);
				}
				pad.Axis(VirtualGamePad.RightX, 32767);
				// HP must stay at 100 on every frame until the target is gone.
				Assert.Equal(100, game.player.HP);
				if (game.sprites.Contains(target))
					return false;
				Assert.Equal(target.Treasure(), game.score);
				Assert.Contains(game.sprites, s => s.B == Behavior.death && s.T == target.T && s.L == target.L);
				return true;
			});
		}
		
		[Fact]
		public void AMonsterTouchingThePlayerHurtsItToDeathAndBackToTheMenu()
		{
			bool dead = false;
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					Play.Clear(game);
					game.player.HP = 5;
					game.Add(null, Behavior.msmall, game.player.L + new Vector2(200, 0), 3, 0f, Vector2.Zero, Color.White);
				}
				if (game.player != null && game.player.HP < 5)
					Assert.Equal("Score 0  HP " + game.player.HP + "  Rockets 0", game.Window.Title);
				if (game.player == null && game.stage == 1)
				{
					// This is set only when the player is gone while stage 1 is still up, so the
					// run cannot end on the menu unless that frame was seen.
					dead = true;
					Assert.Contains(game.sprites, s => s.B == Behavior.death);
					Assert.DoesNotContain(game.sprites, s => s.B == Behavior.plegs || s.B == Behavior.pguns);
				}
				return dead && game.panel != null && game.stage == 0;
			});
		}
	}
}
