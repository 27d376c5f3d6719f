using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonstersShootinMonsters
{
	// Runs the game as Program does, with a component that attaches the pad stand-in and then,
	// frame by frame after the game's own update, plays the input and checks, until it answers true.
	public class Play : GameComponent
	{
		Func<Game1, VirtualGamePad, int, bool> step;
		VirtualGamePad pad;
		int frame;
		Exception failed;
		
		Play(Game1 game, Func<Game1, VirtualGamePad, int, bool> step) : base(game)
		{
			this.step = step;
		}
		
		public override void Initialize()
		{
			pad = new VirtualGamePad();
		}
		
		public override void Update(GameTime gameTime)
		{
			try
			{
				if (step((Game1)Game, pad, frame++))
					Game.Exit();
				else if (frame > 3000)
					throw new Exception("still running after 3000 frames");
			}
			catch (Exception e)
			{
				failed = e;
				Game.Exit();
			}
		}
		
		// Each Game's SDL_Quit unloads the GL libraries, which the next Game in this process then
		// calls into at stale addresses: keep them loaded for the whole test run.
		static Play()
		{
			string arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "aarch64" : "x86_64";
			foreach (string lib in new string[] { "libGL.so.1", "libEGL.so.1", "libEGL_mesa.so.0", "libglapi.so.0", "/usr/lib/" + arch + "-linux-gnu/dri/swrast_dri.so" })
				NativeLibrary.Load(lib);
		}
		
		[DllImport("libSDL2-2.0.so.0")]
		static extern bool SDL_SetHint(string name, string value);
		
		public static void Run(Func<Game1, VirtualGamePad, int, bool> step)
		{
			// Mesa's GLX crashes on a second SDL video session in one process; EGL does not.
			SDL_SetHint("SDL_VIDEO_X11_FORCE_EGL", "1");
			Play play;
			using (Game1 game = new Game1())
			{
				game.IsFixedTimeStep = false;
				game.Components.Add(play = new Play(game, step));
				game.Run();
			}
			if (play.failed != null)
				throw play.failed;
		}
		
		// Leaves the stage to the test: its monsters go, and an msmall far off keeps it from being cleared.
		public static void Clear(Game1 game)
		{
			foreach (MSprite s in game.sprites)
				if (s.isamonster) s.Trash = true;
			game.Add(null, Behavior.msmall, new Vector2(900, 3300), 3, 0f, Vector2.Zero, Color.White);
		}
		
		// From the start: the splash cut short, then A on the menu's "play"; stage 1 is then
		// swapped for the stage asked for, and step counts frames from there.
		public static void Stage(int stage, Func<Game1, VirtualGamePad, int, bool> step)
		{
			int start = -1;
			Run((game, pad, frame) =>
			{
				if (frame == 0)
					game.splash.HP = 1;
				if (start < 0)
				{
					pad.Button(VirtualGamePad.A, game.panel != null && frame % 2 == 0);
					if (game.stage == 0)
						return false;
					if (stage != 1)
						game.StartStage(stage);
					start = frame;
				}
				return step(game, pad, frame - start);
			});
		}
	}
}
