/*
 * Runs from launch with no stage swap. It records the splash's brightest red until the splash is
 * gone, then presses the D-pad and A on the menu and checks which entry the panel highlights.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace MonstersShootinMonsters
{
	public class StartTests
	{
		[Fact]
		public void SplashFadesIntoMenuWhoseHighlightFollowsThePad()
		{
			int brightest = 0, menuat = -1;
			Play.Run((game, pad, frame) =>
			{
				if (game.splash != null)
				{
					brightest = Math.Max(brightest, game.splash.Col.R);
					return false;
				}
				if (menuat < 0)
				{
					menuat = frame;
					Assert.True(brightest == 255 && game.panel.HP == 0);
					Assert.Contains(game.sprites, s => s.B == Behavior.menutile);
				}
				int t = frame - menuat;
				// Each button is down for one frame only, and each check comes three frames after
				// its press, at t 7, 11 and 15.
				pad.Button(VirtualGamePad.DPadDown, t == 2);
				pad.Button(VirtualGamePad.DPadUp, t == 8);
				pad.Button(VirtualGamePad.A, t == 12);
				// These lookups need the panel, so they give null once the menu has closed.
				MSprite play = game.panel != null ? game.sprites.Find(s => s.B == Behavior.menu && s.HP == 0) : null;
				MSprite exit = game.panel != null ? game.sprites.Find(s => s.B == Behavior.menu && s.HP == 1) : null;
				if (t == 1)
					Assert.True(play.Col == game.panel.Col && exit.Col != game.panel.Col);
				if (t == 7)
					Assert.True(exit.Col == game.panel.Col && play.Col != game.panel.Col);
				if (t == 11)
					Assert.Equal(0, game.panel.HP);
				if (t == 15)
				{
					Assert.Null(game.panel);
					Assert.Equal(1, game.stage);
					return true;
				}
				return false;
			});
		}
	}
}
