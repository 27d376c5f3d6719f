/*
 * Plays the three boss stages, 2, 4 and 6, and checks the snake's runs and tiles, the virus's
 * drift, bounce and bees, and the plow's steering, standing, blade and homing rockets. Each
 * callback returns false to keep playing and true once the awaited event has been seen. Most
 * callbacks reset the player's HP to 100 every frame so that the player outlives the check.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace MonstersShootinMonsters
{
	public class BossTests
	{
		[Fact]
		public void TheSnakeRunsFromHoleToHoleWithItsSegmentsOnItsPath()
		{
			// path holds every L the head has had. Each body segment must sit exactly on one of
			// them, with P either the run's target hole or null.
			HashSet<Vector2> path = new HashSet<Vector2>();
			MSprite target = null;
			bool arrived = false;
			Play.Stage(2, (game, pad, frame) =>
			{
				MSprite head = game.head;
				if (frame == 0)
				{
					Assert.True(head.isaboss && head.HP == 60 && head.CM < 1);
					Assert.Equal(4, game.sprites.FindAll(s => s.B == Behavior.snakehole).Count);
					Assert.Contains(game.sprites, s => s.B == Behavior.snakehole && s.L == head.L);
					Assert.Contains(game.sprites, s => s.B == Behavior.msgun && s.P == head);
					target = head.P;
				}
				game.player.HP = 100;
				path.Add(head.L);
				List<MSprite> body = game.sprites.FindAll(s => s.B == Behavior.msbody);
				foreach (MSprite b in body)
					Assert.True(path.Contains(b.L) && (b.P == target || b.P == null));
				// By frame 140 all eight segments of the run exist; the last one came at snaketime
				// 120.
				if (frame == 140)
					Assert.Equal(8, body.Count);
				// On the first frame head.P is null, the head must be on the target hole. A later
				// frame with P set again means a new run to a different hole, starting from where
				// the head stopped.
				if (head.P == null && !arrived)
				{
					Assert.Equal(target.L, head.L);
					arrived = true;
				}
				if (arrived && head.P != null)
				{
					Assert.True(head.P.B == Behavior.snakehole && head.P != target && head.CM < 1);
					Assert.Equal(head.L, game.runfrom);
					return true;
				}
				return false;
			});
		}
		
		[Fact]
		public void TheSnakeLightsTheTilesUnderItAndItsDeathEndsTheStage()
		{
			int score = 0;
			Play.Stage(2, (game, pad, frame) =>
			{
				if (frame < 60)
					return false;
				if (frame == 60)
				{
					MSprite head = game.head;
					// At frame 60 a tile within 90 of the head is lit and a tile over 1000 away is
					// not. The head and its shots are then zeroed, so the next frame should show
					// stage 3 with 5 more points and a btile floor.
					Assert.True(game.sprites.Exists(s => s.B == Behavior.mstile && s.HP == 1 && (s.L - head.L).Length() < 90f));
					Assert.True(game.sprites.Exists(s => s.B == Behavior.mstile && s.HP == 0 && (s.L - head.L).Length() > 1000f));
					score = game.score;
					foreach (MSprite s in game.sprites)
						if (s == head || s.B == Behavior.msshot) s.HP = 0;
					return false;
				}
				Assert.Equal(3, game.stage);
				Assert.Equal(score + 5, game.score);
				Assert.Contains(game.sprites, s => s.B == Behavior.btile);
				return true;
			});
		}
			
		[Fact]
		public void AVirusDriftsWithItsSmallOnesLightsItsTilesAndTurnsBackAtAWall()
		{
			MSprite big = null;
			List<MSprite> small = null;
			Play.Stage(4, (game, pad, frame) =>
			{
				game.player.HP = 100;
				if (frame == 0)
				{
					List<MSprite> viruses = game.sprites.FindAll(s => s.B == Behavior.bvirus);
					Assert.Equal(3, viruses.Count);
					foreach (MSprite v in viruses)
						Assert.True(v.isaboss && v.HP == 30 && Math.Abs(v.V.Length() - 3f) < 0.01f);
					big = viruses[0];
					small = game.sprites.FindAll(s => s.B == Behavior.svirus && s.P == big);
					Assert.Equal(4, small.Count);
					// Moves the big virus and its small ones together so the big one sits 200 from
					// the right edge of the interior, then drives it right at 3.
					Vector2 d = new Vector2(Game1.inmax - 200f, big.L.Y) - big.L;
					foreach (MSprite s in game.sprites)
						if (s == big || s.P == big)
						{
							s.L += d;
							s.UpdateBounding();
						}
					big.V = new Vector2(3f, 0f);
					return false;
				}
				if (frame == 2)
				{
					Assert.True(game.sprites.Exists(s => s.B == Behavior.vstile && s.HP == 1 && (s.L - big.L).Length() < 90f));
					Assert.True(game.sprites.Exists(s => s.B == Behavior.vstile && s.HP == 0 && (s.L - big.L).Length() > 1500f));
				}
				if (frame == 10)
					foreach (MSprite s in small)
						Assert.True(s.V == big.V && s.HP == 2);
				// On every frame the virus's right side, 57 past its L, must stay inside inmax.
				// The callback returns true once the big virus and all four small ones move left.
				Assert.True(big.L.X + 57f <= Game1.inmax);
				return big.V.X < 0 && small.TrueForAll(s => s.V.X < 0);
			});
		}
		
		[Fact]
		public void AVirusLetsOutBeesThatHurtThePlayer()
		{
			MSprite bee = null;
			int hp = 0;
			Play.Stage(4, (game, pad, frame) =>
			{
				if (bee == null)
				{
					// Waits for the first bee. It must start on a big virus and point at the
					// player to within about 8 degrees (a dot product above 0.99).
					bee = game.sprites.Find(s => s.B == Behavior.bees);
					if (bee == null)
						return false;
					Assert.Contains(game.sprites, s => s.B == Behavior.bvirus && s.L == bee.L);
					Vector2 to = game.player.L - bee.L;
					to.Normalize();
					Assert.True(Vector2.Dot(to, bee.AngletoVector(bee.R)) > 0.99f);
				}
				// HP is recorded while the bee lives. Once the bee is gone, it must have vanished
				// within 44 + 12 of the player, the player's and bee's half-widths from Size, and
				// the player must have lost HP.
				if (game.sprites.Contains(bee))
				{
					hp = game.player.HP;
					return false;
				}
				Assert.True((bee.L - game.player.L).Length() < 44f + 12f);
				Assert.True(game.player.HP < hp);
				return true;
			});
		}
		
		[Fact]
		public void ThePlowDrivesAtThePlayerAndStandsThenTurnsAtAWall()
		{
			MSprite plow = null;
			Vector2 stand = Vector2.Zero;
			int stood = -1;
			Play.Stage(6, (game, pad, frame) =>
			{
				game.player.HP = 100;
				if (frame == 0)
				{
					plow = game.sprites.Find(s => s.B == Behavior.mplow);
					Assert.True(plow.isaboss && plow.HP == 60);
					Assert.Contains(game.sprites, s => s.B == Behavior.mpplow && s.P == plow);
					Assert.Contains(game.sprites, s => s.B == Behavior.mpgun && s.P == plow);
					Assert.Equal(10, game.sprites.FindAll(s => s.B == Behavior.sblock || s.B == Behavior.bblock).Count);
					Vector2 d = game.player.L - plow.L;
					Assert.Equal(Math.Abs(d.X) > Math.Abs(d.Y) ? new Vector2(Math.Sign(d.X) * 4, 0) : new Vector2(0, Math.Sign(d.Y) * 4), plow.V);
					foreach (MSprite s in game.sprites)
						if (s.B == Behavior.sblock || s.B == Behavior.bblock) s.Trash = true;
					// With the blocks trashed, the plow is put 120 below inmin and 300 right of
					// the player, driving up at 4. It reaches the top wall and, with the player
					// far below, turns to (0, 4).
					plow.L = new Vector2(game.player.L.X + 300f, Game1.inmin + 120f);
					plow.V = new Vector2(0f, -4f);
					plow.UpdateBounding();
					return false;
				}
				// 98 is half the plow's 196 width, so its top edge must never cross inmin.
				Assert.True(plow.L.Y - 98f >= Game1.inmin);
				if (stood < 0 && plow.PD > 0)
				{
					Assert.Equal(new Vector2(0f, 4f), plow.V);
					stood = frame;
					stand = plow.L;
				}
				// After turning, the plow must stand still for 55 frames and must have moved down
				// past its start by frame stood + 70.
				if (stood > 0 && frame < stood + 55)
					Assert.Equal(stand, plow.L);
				return stood > 0 && frame == stood + 70 && plow.L.Y > Game1.inmin + 120f;
			});
		}
		
		[Fact]
		public void ThePlowsBladePushesABlockThatSlowsToAStop()
		{
			MSprite plow = null, block = null;
			float stopped = 0f;
			Play.Stage(6, (game, pad, frame) =>
			{
				game.player.HP = 100;
				if (frame == 0)
				{
					foreach (MSprite s in game.sprites)
						if (s.B == Behavior.sblock || s.B == Behavior.bblock) s.Trash = true;
					plow = game.sprites.Find(s => s.B == Behavior.mplow);
					plow.L = new Vector2(1200f, 1400f);
					plow.V = new Vector2(4f, 0f);
					// The block sits 210 ahead of the plow, on its line of travel.
					block = game.Add(null, Behavior.sblock, new Vector2(1410f, 1400f), 4, 0f, Vector2.Zero, Color.White);
					return false;
				}
				// On the first push the block takes the plow's V. The block must then coast more
				// than 40 past that point and slow below 0.05 after frame 60.
				if (stopped == 0f && block.PD > 0)
				{
					Assert.Equal(plow.V, block.V);
					plow.PD = 1000;
					stopped = block.L.X;
				}
				return stopped > 0f && frame > 60 && block.V.Length() < 0.05f && block.L.X > stopped + 40f;
			});
		}
		
		[Fact]
		public void AHomingRocketExplodesOnThePlayerAndHurtsIt()
		{
			Play.Stage(6, (game, pad, frame) =>
			{
				if (frame == 0)
				{
					foreach (MSprite s in game.sprites)
						if (s.B == Behavior.sblock || s.B == Behavior.bblock) s.Trash = true;
					MSprite plow = game.sprites.Find(s => s.B == Behavior.mplow);
					plow.L = game.player.L + new Vector2(100f, -700f);
					// The gun's PD of 119 makes its counter reach 120 on the next Rules frame, so
					// an hrocket fires at once.
					plow.PD = 10000;
					game.sprites.Find(s => s.B == Behavior.mpgun).PD = 119;
					return false;
				}
				MSprite boom = game.sprites.Find(s => s.B == Behavior.mexplosion);
				// Until an explosion appears, the player must be untouched. The explosion must
				// then be within 44 + 22 + 5 of the player: the player's and rocket's half-widths
				// from Size, plus 5.
				if (boom == null)
				{
					Assert.Equal(100, game.player.HP);
					return false;
				}
				Assert.True((boom.L - game.player.L).Length() < 44f + 22f + 5f);
				return game.player.HP < 100;
			});
		}
	}
}
