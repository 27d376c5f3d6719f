/*
 * Plays stage 1 with just the player and one prey and uses the triggers to throw, catch, swing and
 * release the grapple. Each phase is checked through the chain's sprites and the prey's kind.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace MonstersShootinMonsters
{
	public class GrappleTests
	{
		static float Angle(Vector2 v)
		{
			// Measures the angle from the −Y direction: (0, −1) gives 0 and (1, 0) gives π/2, the
			// same convention Rules uses to aim bees.
			return (float)Math.Atan2(v.X, -v.Y);
		}
		
		[Fact]
		public void TheChainCatchesSwingsAndFlingsAMonsterIntoAnother()
		{
			MSprite prey = null, victim = null;
			int caughtat = -1, flungat = -1;
			float angle = 0f, reach = -1f;
			Play.Stage(1, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					Play.Clear(game);
					prey = game.Add(null, Behavior.msmall, game.player.L + new Vector2(-29, -300), 100, 0f, Vector2.Zero, Color.White);
				}
				// Both triggers are held until the catch. The left is released at the catch and
				// the right at the fling, so the grapple stays out until the fling.
				pad.Axis(VirtualGamePad.TriggerRight, flungat < 0 ? 32767 : -32768);
				pad.Axis(VirtualGamePad.TriggerLeft, caughtat < 0 ? 32767 : -32768);
				if (caughtat < 0)
				{
					if (game.caught == null)
					{
						if (frame > 0)
						{
							// Until the catch, the tip must get further from the grapple on every
							// frame.
							float length = (game.tip.L - game.grapple.L).Length();
							Assert.True(length > reach);
							reach = length;
						}
						return false;
					}
					Assert.True(prey.B == Behavior.grappled && prey.P == game.tip && game.tip.B == Behavior.pgchain3);
					Assert.True(game.sprites.FindAll(s => s.B == Behavior.pgchain3).Count > 2);
					caughtat = frame;
					angle = Angle(prey.L - game.player.L);
				}
				else if (frame == caughtat + 20)
				{
					// Twenty frames after the catch, the prey must have swung between 0.5 and 3
					// radians in the direction of rising Angle.
					Assert.InRange(Angle(prey.L - game.player.L) - angle, 0.5f, 3f);
					flungat = frame;
				}
				else if (frame == flungat + 2)
				{
					Assert.True(prey.B == Behavior.flung && prey.P == null && prey.isashot && prey.V.Length() > 5f);
					Assert.True(game.tip == null && !game.sprites.Exists(s => s.B == Behavior.pgchain3));
					Vector2 ahead = prey.V;
					ahead.Normalize();
					// A victim is placed 60 ahead of the flung prey; the callback returns true
					// once the prey has hurt it.
					victim = game.Add(null, Behavior.msmall, prey.L + ahead * 60f, 100, 0f, Vector2.Zero, Color.White);
				}
				return victim != null && victim.HP < 100;
			});
		}
	}
}
