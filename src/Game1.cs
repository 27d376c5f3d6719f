/*
 * Runs the game. LoadContent builds white placeholder textures, shares one between kinds of equal
 * size, and shows a splash sprite; removing that sprite opens a menu whose first choice starts
 * stage 1. Each Update calls every sprite's Behave in list order, threading the scroll offset
 * through them. It then handles either the menu or Rules, spreads Trash down from each trashed
 * sprite to sprites whose P it is, and removes them all. Odd stages lay out ordinary monsters,
 * while even ones cycle through snake, virus and plow bosses. Clearing every monster starts the
 * next stage with the player and its direct children kept, and the player's death leads back to
 * the menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MonstersShootinMonsters
{
	public class Game1 : Microsoft.Xna.Framework.Game
	{
		public GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
		
		/// <summary>
		/// Every pass in Update, Rules and Draw walks this list in order. Rules marks sprites with
		/// Trash instead of removing them, so indexes stay stable until Update's RemoveAll.
		/// </summary>
		public List<MSprite> sprites = new List<MSprite>();
		/// <summary>
		/// Holds one entry per kind; kinds with the same Size share a single Texture2D object.
		/// </summary>
		public Dictionary<Behavior, Texture2D> tex = new Dictionary<Behavior, Texture2D>();
		/// <summary>
		/// Rules indexes this array with legs.HP, so that HP has to stay within 0 to 3.
		/// </summary>
		public Texture2D[] legframes = new Texture2D[4];
		public Texture2D shield;
		
		public int screenwidth = 1280;
		public int screenheight = 720;
		public float scale = 1f;
		public float speed = 8f;
		/// <summary>
		/// Each sprite's Behave receives this and returns it in turn, and then it is passed to
		/// every Draw.
		/// </summary>
		public Vector2 offset = Vector2.Zero;
		
		// the level's interior, inside the walls of an lsquare at 512 with S 1.5
		public const float inmin = 704f;
		public const float inmax = 3392f;
		
		/// <summary>
		/// Direct handles into sprites, each null while its sprite is absent. Update tests splash,
		/// panel and player, and Rules tests tip, caught and head, to tell what is running.
		/// </summary>
		public MSprite splash, panel, player, legs, guns, grapple, tip, caught, head, runto;
		/// <summary>
		/// runfrom is the head's L at the start of a snake run; every body segment of that run is
		/// added there.
		/// </summary>
		public Vector2 runfrom;
		/// <summary>
		/// snaketime counts Rules frames since the current snake run began. While rockets is above
		/// zero, the player's guns fire rockets instead of shots.
		/// </summary>
		public int stage, score, rockets, snaketime;
		public Random rand = new Random();
		/// <summary>
		/// Holds the pad state from the previous Update, which Pressed compares with the current
		/// one so that a held input acts only once.
		/// </summary>
		GamePadState oldpad;
		
		public Game1()
		{
			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = screenwidth;
			graphics.PreferredBackBufferHeight = screenheight;
		}
		
		/// <summary>
		/// Makes a w×h texture with every pixel white. It needs GraphicsDevice, so it is only
		/// called from LoadContent.
		/// </summary>
		Texture2D Blank(int w, int h)
		{
			Texture2D t = new Texture2D(GraphicsDevice, w, h);
			Color[] c = new Color[w * h];
			Array.Fill(c, Color.White);
			t.SetData(c);
			return t;
		}
		
		// Placeholder art: about twice each kind's bounding radius across.
		static Point Size(Behavior b)
		{
			// Gives full rectangles for the splash, menu, level and floor kinds; every other kind
			// falls through to a square.
			switch (b)
			{
			case Behavior.splashscreen: return new Point(640, 360);
			case Behavior.background: return new Point(480, 240);
			case Behavior.menu: return new Point(320, 48);
			case Behavior.lsquare: case Behavior.ldiamond: case Behavior.lcircle: return new Point(2048, 2048);
			case Behavior.btile: case Behavior.mstile: case Behavior.vstile: return new Point(128, 128);
			}
			// Kinds not listed below, such as plegs, menutile, death and grappled, stay 64 × 64.
			int w = 64;
			switch (b)
			{
			case Behavior.player: case Behavior.pguns: case Behavior.pgrapple: case Behavior.upgrade: w = 88; break;
			case Behavior.pshot: case Behavior.mshot: case Behavior.msshot: case Behavior.bees: w = 24; break;
			case Behavior.pgchain: case Behavior.pgchain2: case Behavior.pgchain3: w = 16; break;
			case Behavior.mmedium: case Behavior.mmring: w = 128; break;
			case Behavior.mlarge: w = 512; break;
			case Behavior.mlring: w = 400; break;
			case Behavior.mmgun: case Behavior.mlgun: case Behavior.msgun: case Behavior.mpgun: case Behavior.procket: case Behavior.mrocket: case Behavior.hrocket: w = 44; break;
			case Behavior.pexplosion: case Behavior.mexplosion: w = 370; break;
			case Behavior.bvirus: case Behavior.svirus: w = 116; break;
			case Behavior.snakehole: case Behavior.mpplow: w = 256; break;
			case Behavior.mshead: case Behavior.msbody: w = 240; break;
			case Behavior.sblock: w = 124; break;
			case Behavior.bblock: w = 248; break;
			case Behavior.mplow: w = 196; break;
			}
			return new Point(w, w);
		}
		
		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			// The cache is keyed by size, so player, pguns, pgrapple and upgrade, for example, all
			// get the same 88 × 88 object.
			Dictionary<Point, Texture2D> made = new Dictionary<Point, Texture2D>();
			foreach (Behavior b in Enum.GetValues<Behavior>())
			{
				Point p = Size(b);
				if (!made.ContainsKey(p)) made[p] = Blank(p.X, p.Y);
				tex[b] = made[p];
			}
			// Builds four separate frames even though they are the same size, because legs.HP
			// chooses between them in Rules.
			for (int i = 0; i < 4; i++)
				legframes[i] = Blank(64, 64);
			
			// Update watches this sprite and opens the menu on the frame its Trash is set.
			splash = Add(null, Behavior.splashscreen, new Vector2(screenwidth / 2, screenheight / 2), 384, 0f, Vector2.Zero, Color.Black);
		}
		
		public MSprite Add(MSprite p, Behavior b, Vector2 l, int hp, float r, Vector2 v, Color col)
		{
			Texture2D t = tex[b];
			// c is the texture's centre, for example (44, 44) for an 88 square. The one exception
			// is lsquare, which gets zero.
			Vector2 c = b == Behavior.lsquare ? Vector2.Zero : new Vector2(t.Width / 2, t.Height / 2);
			MSprite s = new MSprite(p, t, c, l, b, hp, r, v, col);
			// New sprites go to the end of the list, so a sprite added while Rules runs is outside
			// Rules' loops bounded by n until the next frame.
			sprites.Add(s);
			return s;
		}
		
		/// <summary>
		/// Tears down whatever is running and builds the menu: a grid of faint tiles, a gold panel,
		/// and two items whose P is the panel.
		/// </summary>
		public void OpenMenu()
		{
			sprites.Clear();
			player = null;
			stage = 0;
			offset = Vector2.Zero;
			// Lays 20 columns by 12 rows of 64-pixel tiles over the 1280 × 720 screen, with the
			// last row running past the bottom edge. Each tile's HP is x + y, for example 64 for
			// the corner tile at (32, 32).
			for (int x = 32; x < screenwidth + 32; x += 64)
				for (int y = 32; y < screenheight + 32; y += 64)
					Add(null, Behavior.menutile, new Vector2(x, y), x + y, 0f, Vector2.Zero, new Color(64, 64, 64, 64));
			// panel.HP is the menu choice. Update keeps it at 0 or 1, where 0 starts stage 1 and 1
			// exits, and the two items below carry HP 0 and 1 to match.
			panel = Add(null, Behavior.background, new Vector2(screenwidth / 2, screenheight / 2), 0, 0f, Vector2.Zero, Color.Gold);
			panel.CM = 0.3f;
			Add(panel, Behavior.menu, new Vector2(screenwidth / 2, screenheight / 2 - 40), 0, 0f, Vector2.Zero, Color.DimGray);
			Add(panel, Behavior.menu, new Vector2(screenwidth / 2, screenheight / 2 + 40), 1, 0f, Vector2.Zero, Color.DimGray);
		}
		
		// A random place in the interior, at least 600 from the player.
		Vector2 Place()
		{
			Vector2 l;
			// The range 960 to 3135 keeps 256 clear of both inmin and inmax. With no player, the
			// first try is returned.
			do l = new Vector2(rand.Next(960, 3136), rand.Next(960, 3136));
			while (player != null && (l - player.L).Length() < 600f);
			return l;
		}
		
		/// <summary>
		/// Builds stage n on a fresh list: the level, a floor, the player carried over or created,
		/// then the monsters for the stage's kind.
		/// </summary>
		public void StartStage(int n)
		{
			stage = n;
			panel = null;
			// Keeps only the player and sprites whose P is the player. Deeper sprites, such as
			// chain links whose P is the grapple, are dropped along with everything else.
			List<MSprite> keep = player == null ? new List<MSprite>() : sprites.FindAll(s => s == player || s.P == player);
			sprites.Clear();
			MSprite level = Add(null, Behavior.lsquare, new Vector2(512, 512), 0, 0f, Vector2.Zero, Color.DimGray);
			// As everywhere in this file, UpdateBounding follows a change to S or L.
			level.S = 1.5f;
			level.UpdateBounding();
			// kind is 0 for odd n and cycles 1, 2, 3 for even n. For example, n = 2 gives (1 − 1)
			// % 3 + 1 = 1 (the snake), n = 4 gives 2 (the virus), n = 6 gives 3 (the plow), and n
			// = 8 is back to 1.
			int kind = n % 2 == 1 ? 0 : (n / 2 - 1) % 3 + 1;
			Behavior floor = kind == 1 ? Behavior.mstile : kind == 2 ? Behavior.vstile : Behavior.btile;
			// Starting at inmin + 64 and stepping by 128, 21 tiles per axis cover 704 to 3392
			// exactly; the last centre is 3328.
			for (float x = inmin + 64; x < inmax; x += 128)
				for (float y = inmin + 64; y < inmax; y += 128)
					Add(null, floor, new Vector2(x, y), 0, 0f, Vector2.Zero, Color.White);
			// The kept sprites go after the floor, so they come later than it in every pass, Draw
			// included.
			sprites.AddRange(keep);
			if (player == null)
			{
				Vector2 centre = new Vector2((inmin + inmax) / 2, (inmin + inmax) / 2);
				player = Add(null, Behavior.player, centre, 100, 0f, Vector2.Zero, Color.LightBlue);
				legs = Add(player, Behavior.plegs, centre, 3, 0f, Vector2.Zero, Color.SteelBlue);
				// Swaps the last two entries so that legs comes before player in the list.
				sprites.Reverse(sprites.Count - 2, 2);
				guns = Add(player, Behavior.pguns, centre, 0, 0f, Vector2.Zero, Color.LightGray);
				grapple = Add(player, Behavior.pgrapple, centre, 0, 0f, Vector2.Zero, Color.Silver);
				guns.CM = grapple.CM = 0.5f;
			}
			tip = caught = head = null;
			if (kind == 0)
			{
				// more is 1 on stage 1 and 2 on stage 3. That gives 4 small, 2 medium and 1 large
				// monster on stage 1, and twice as many on stage 3.
				int more = (n + 1) / 2;
				for (int i = 0; i < 4 * more; i++)
					Add(null, Behavior.msmall, Place(), 3, 0f, Vector2.Zero, Color.LimeGreen);
				for (int i = 0; i < 2 * more; i++)
				{
					MSprite m = Add(null, Behavior.mmedium, Place(), 6, 0f, Vector2.Zero, Color.Orange);
					// The ring and gun start at the body's L with the body as their P, so Update's
					// Trash spreading removes them together with the body.
					Add(m, Behavior.mmring, m.L, 5, 0f, Vector2.Zero, Color.OrangeRed);
					Add(m, Behavior.mmgun, m.L, 1, 0f, Vector2.Zero, Color.DarkOrange);
				}
				for (int i = 0; i < more; i++)
				{
					MSprite m = Add(null, Behavior.mlarge, Place(), 20, 0f, Vector2.Zero, Color.Purple);
					Add(m, Behavior.mlring, m.L, 5, 0f, Vector2.Zero, Color.MediumPurple);
					Add(m, Behavior.mlgun, m.L, 1, 0f, Vector2.Zero, Color.Plum);
				}
			}
			if (kind == 1)
			{
				for (int i = 0; i < 4; i++)
					Add(null, Behavior.snakehole, new Vector2(i % 2 == 0 ? 1216 : 2880, i < 2 ? 1216 : 2880), 0, 0f, Vector2.Zero, Color.Black);
				// The last four sprites added are the holes, so rand.Next(4) picks the hole the
				// head starts on.
				head = Add(null, Behavior.mshead, sprites[sprites.Count - 1 - rand.Next(4)].L, 60, 0f, Vector2.Zero, Color.YellowGreen);
				head.isaboss = true;
				Add(head, Behavior.msgun, head.L, 1, 0f, Vector2.Zero, Color.Olive);
				SnakeRun();
			}
			if (kind == 2)
				for (int i = 0; i < 3; i++)
				{
					MSprite m = Add(null, Behavior.bvirus, Place(), 30, 0f, Vector2.Zero, Color.Crimson);
					m.isaboss = true;
					m.V = m.AngletoVector((float)(rand.NextDouble() * Math.PI * 2)) * 3f;
					// The four small ones sit 86 from the big one at quarter turns and start with
					// its V.
					for (int j = 0; j < 4; j++)
						Add(m, Behavior.svirus, m.L + m.AngletoVector(j * (float)Math.PI / 2) * 86f, 2, 0f, m.V, Color.Pink);
				}
			if (kind == 3)
			{
				Vector2 l = Place();
				MSprite m = Add(null, Behavior.mplow, l, 60, 0f, Plow(l), Color.SlateGray);
				m.isaboss = true;
				Add(m, Behavior.mpplow, l, 20, 0f, Vector2.Zero, Color.LightSlateGray);
				Add(m, Behavior.mpgun, l, 1, 0f, Vector2.Zero, Color.DimGray);
				for (int i = 0; i < 10; i++)
				{
					MSprite b = Add(null, i % 2 == 0 ? Behavior.sblock : Behavior.bblock, Place(), i % 2 == 0 ? 4 : 10, 0f, Vector2.Zero, Color.SandyBrown);
					// A block is moved to a new Place until it collides with no other sprite
					// marked isamonster.
					while (sprites.Exists(o => o != b && o.isamonster && b.Collides(o)))
					{
						b.L = Place();
						b.UpdateBounding();
					}
				}
			}
		}
		
		// A snake run: the head fades in at its hole and travels to another.
		void SnakeRun()
		{
			// Requires head to be set and at least one hole at a different L. The chosen hole
			// becomes both head.P and runto, and CM and snaketime restart. Rules calls this again
			// once head.P is null and head.CM is 0.
			List<MSprite> holes = sprites.FindAll(s => s.B == Behavior.snakehole && s.L != head.L);
			head.P = runto = holes[rand.Next(holes.Count)];
			head.CM = 0.01f;
			head.UpdateBounding();
			runfrom = head.L;
			snaketime = 0;
		}
		
		// The plow drives at speed 4 toward the player along the axis on which it lies further away.
		Vector2 Plow(Vector2 l)
		{
			// With no player, the plow steers toward the origin. For example, d = (−300, 100)
			// gives (−4, 0). When |d.X| equals |d.Y| the Y axis wins, and d = 0 gives a zero
			// vector.
			Vector2 d = (player != null ? player.L : Vector2.Zero) - l;
			if (Math.Abs(d.X) > Math.Abs(d.Y))
				return new Vector2(Math.Sign(d.X) * 4f, 0f);
			return new Vector2(0f, Math.Sign(d.Y) * 4f);
		}
		
		// A monster as the rules see it: one held or thrown by the grapple is the player's weapon.
		static bool Monster(MSprite s)
		{
			return s.isamonster && s.B != Behavior.grappled && s.B != Behavior.flung;
		}
		
		static bool Walks(Behavior b)
		{
			// These are the kinds whose move this frame Rules undoes when they overlap a level or
			// fixture sprite.
			return b == Behavior.player || b == Behavior.msmall || b == Behavior.mmedium || b == Behavior.mlarge || b == Behavior.bvirus
				|| b == Behavior.svirus || b == Behavior.mplow || b == Behavior.sblock || b == Behavior.bblock;
		}
		
		void Fire(MSprite gun, Behavior b, float v)
		{
			// The new sprite starts at the gun's L with the gun's R, HP 1, and velocity
			// AngletoVector(R) × v. Player shots and rockets are yellow; all others are red.
			Add(null, b, gun.L, 1, gun.R, gun.AngletoVector(gun.R) * v, b == Behavior.pshot || b == Behavior.procket ? Color.Yellow : Color.Red);
		}
		
		void Explode(MSprite s)
		{
			// Every rocket other than procket, the plow's hrocket included, makes an mexplosion,
			// which counts as hostile to the player. The explosion starts at S 0.1 with HP 185.
			s.Trash = true;
			MSprite e = Add(null, s.B == Behavior.procket ? Behavior.pexplosion : Behavior.mexplosion, s.L, 185, 0f, Vector2.Zero, Color.OrangeRed);
			e.S = 0.1f;
			e.UpdateBounding();
		}
		
		bool Pressed(bool now, bool before)
		{
			// Returns true only on the frame the input goes from up to down.
			return now && !before;
		}
		
		protected override void Update(GameTime gameTime)
		{
			GamePadState pad = GamePad.GetState(PlayerIndex.One);
			if (pad.Buttons.Back == ButtonState.Pressed)
				Exit();
			
			// Each menu item is reset to DimGray before the sprites' Behave runs.
			if (panel != null)
				foreach (MSprite s in sprites)
					if (s.B == Behavior.menu) s.Col = Color.DimGray;
			
			// n and ol freeze the count and the positions from before Behave moves anything. Rules
			// uses ol[i] to undo a move into a wall, and its first two loops stop at n.
			int n = sprites.Count;
			Vector2[] ol = new Vector2[n];
			Vector2 ploc = player != null ? player.L : Vector2.Zero;
			for (int i = 0; i < n; i++)
			{
				ol[i] = sprites[i].L;
				// Each Behave receives the offset returned by the one before it, in list order.
				offset = sprites[i].Behave(PlayerIndex.One, ploc, offset, screenwidth, screenheight, scale, speed);
			}
			
			if (panel != null)
			{
				// Tilting the stick past 0.5 counts like the D-pad. Down moves the choice to 1 and
				// up moves it to 0, clamped at those values.
				if (Pressed(pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -0.5f, oldpad.DPad.Down == ButtonState.Pressed || oldpad.ThumbSticks.Left.Y < -0.5f))
					panel.HP = Math.Min(panel.HP + 1, 1);
				if (Pressed(pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > 0.5f, oldpad.DPad.Up == ButtonState.Pressed || oldpad.ThumbSticks.Left.Y > 0.5f))
					panel.HP = Math.Max(panel.HP - 1, 0);
				if (Pressed(pad.Buttons.A == ButtonState.Pressed, oldpad.Buttons.A == ButtonState.Pressed))
				{
					// Choice 0 resets score and rockets and starts stage 1, which creates a new
					// player because OpenMenu cleared it. Choice 1 exits.
					if (panel.HP == 0)
					{
						score = rockets = 0;
						StartStage(1);
					}
					else Exit();
				}
			}
			else if (stage > 0)
				Rules(n, ol, pad);
			oldpad = pad;
			
			// Repeats until no sprite changes, so Trash reaches every depth of P, for example from
			// the player to its grapple, then the tip, then a monster hanging from the tip. Only
			// after that are all trashed sprites removed.
			for (bool more = true; more; )
			{
				more = false;
				foreach (MSprite s in sprites)
					if (!s.Trash && s.P != null && s.P.Trash)
						s.Trash = more = true;
			}
			sprites.RemoveAll(s => s.Trash);
			
			// The splash becomes the menu on the first frame its Trash is set.
			if (splash != null && splash.Trash)
			{
				splash = null;
				OpenMenu();
			}
			// After the player dies, the menu waits until no death sprite remains.
			if (stage > 0 && player == null && !sprites.Exists(s => s.B == Behavior.death))
				OpenMenu();
			// The check runs after removal, and the player is still set at this point, so
			// StartStage keeps it.
			if (stage > 0 && player != null && !sprites.Exists(s => s.isamonster))
				StartStage(stage + 1);
			if (player != null)
				Window.Title = "Score " + score + "  HP " + player.HP + "  Rockets " + rockets;
			
			base.Update(gameTime);
		}
		
		/// <summary>
		/// Applies one frame of gameplay in this order: player input and grapple, pushing walking
		/// kinds back out of walls, contacts and damage, guns and spawns, the snake's run, then
		/// deaths and score.
		/// </summary>
		void Rules(int n, Vector2[] ol, GamePadState pad)
		{
			if (player != null)
			{
				legs.T = legframes[legs.HP];
				
				// A right stick past 0.5 deflection (0.25 when squared) counts guns.PD up. It
				// fires on every sixth such frame: a rocket at 12 while any remain, otherwise a
				// shot at 16.
				if (pad.ThumbSticks.Right.LengthSquared() > 0.25f && ++guns.PD % 6 == 0)
				{
					if (rockets > 0)
					{
						rockets--;
						Fire(guns, Behavior.procket, 12f);
					}
					else Fire(guns, Behavior.pshot, 16f);
				}
				
				bool held = pad.Triggers.Left >= 0.1f || pad.Triggers.Right >= 0.1f;
				// The grapple retracts when both triggers are released, or once tip.PD reaches 40
				// with nothing caught. Every chain sprite, the tip included, is trashed.
				if (tip != null && (!held || (caught == null && tip.PD >= 40)))
				{
					foreach (MSprite s in sprites)
						if (s.B == Behavior.pgchain || s.B == Behavior.pgchain2 || s.B == Behavior.pgchain3)
							s.Trash = true;
					tip = caught = null;
				}
				else if (tip == null && held)
					tip = Add(grapple, Behavior.pgchain, grapple.L, 0, grapple.R, Vector2.Zero, Color.Silver);
				else if (tip != null && caught == null && tip.PD % 2 == 0)
					Add(grapple, Behavior.pgchain2, tip.L, 0, grapple.R, Vector2.Zero, Color.Silver).PD = tip.PD;
			}
			
			// A walking kind that overlaps a level or fixture sprite goes back to its L from
			// before Behave. Only the first overlap found is handled.
			for (int i = 0; i < n; i++)
			{
				MSprite s = sprites[i];
				if (Walks(s.B))
					foreach (MSprite w in sprites)
						if ((w.isalevel || w.isafixture) && w != s && s.Collides(w))
						{
							s.L = ol[i];
							s.UpdateBounding();
							// A big virus bounces by reversing V. A plow hitting the level gets PD
							// 60 and a fresh heading from Plow, for example (0, 4) after driving
							// up into the top wall with the player below.
							if (s.B == Behavior.bvirus)
								s.V = -s.V;
							if (s.B == Behavior.mplow && w.isalevel)
							{
								s.PD = 60;
								s.V = Plow(s.L);
							}
							break;
						}
			}
			
			for (int i = 0; i < n; i++)
			{
				MSprite s = sprites[i];
				// Only sprites that can cause an effect scan the list: rockets, shots, explosions,
				// hostile monsters, the player and the tip.
				bool rocket = s.B == Behavior.procket || s.B == Behavior.mrocket || s.B == Behavior.hrocket;
				bool hostile = (Monster(s) && !s.isafixture) || s.B == Behavior.mexplosion;
				if (!s.Trash && (hostile || rocket || s.isashot || s.B == Behavior.pexplosion || s == player || s == tip))
				foreach (MSprite t in sprites)
				{
					if (t == s || t.Trash || !s.Collides(t)) continue;
					// A player shot is spent on the first monster or fixture it overlaps. A
					// monster loses 1 HP and, unless it is a boss, is shoved by a quarter of the
					// shot's V.
					if (s.B == Behavior.pshot && (Monster(t) || t.isafixture))
					{
						s.Trash = true;
						if (Monster(t))
						{
							t.HP--;
							if (!t.isaboss) t.V += s.V / 4f;
						}
						break;
					}
					// A player explosion takes 1 HP from each monster it overlaps, on every frame
					// of overlap. So does a grappled or flung monster while isashot is set, but it
					// spares sprites whose P it is.
					if (Monster(t) && (s.B == Behavior.pexplosion || ((s.B == Behavior.grappled || s.B == Behavior.flung) && s.isashot && t.P != s)))
						t.HP--;
					// procket explodes on monsters, the other rockets on the player, and all
					// rockets on walls and fixtures. The break must come straight after Explode:
					// Explode adds to sprites, and continuing the foreach would make the list's
					// enumerator throw.
					if (rocket && (t.isalevel || t.isafixture || (s.B == Behavior.procket ? Monster(t) : t == player)))
					{
						Explode(s);
						break;
					}
					// Hostile contact costs the player 1 HP for each frame it lasts and knocks it
					// away at speed 16, or leaves it still if both share one L. Only mshot, msshot
					// and bees are used up by the hit.
					if (t == player && hostile)
					{
						player.HP--;
						Vector2 away = player.L - s.L;
						if (away != Vector2.Zero) away.Normalize();
						player.V = away * 16f;
						if (s.B == Behavior.mshot || s.B == Behavior.msshot || s.B == Behavior.bees)
							s.Trash = true;
					}
					if (s == player && t.B == Behavior.upgrade)
					{
						t.Trash = true;
						rockets += 10;
					}
					// The tip holds one monster at a time, never a boss or a fixture. The monster
					// becomes grappled with the tip as its P and PD 30, and every chain link, the
					// tip among them, becomes pgchain3. A catch also stops the tip.PD 40 retract
					// above.
					if (s == tip && caught == null && Monster(t) && !t.isaboss && !t.isafixture)
					{
						caught = t;
						t.B = Behavior.grappled;
						t.P = tip;
						t.PD = 30;
						t.UpdateBounding();
						foreach (MSprite c in sprites)
							if (c.B == Behavior.pgchain || c.B == Behavior.pgchain2)
								c.B = Behavior.pgchain3;
					}
				}
				
				// Each gun counts its own PD. mmgun fires mshot every 90 frames. msgun counts only
				// frames when its CM is exactly 1 and fires msshot every 60 of those. Both shoot
				// at speed 8, mlgun fires mrocket every 150 frames at 6, and mpgun fires hrocket
				// every 120 at 5.
				if ((s.B == Behavior.mmgun && ++s.PD % 90 == 0) || (s.B == Behavior.msgun && s.CM == 1 && ++s.PD % 60 == 0))
					Fire(s, s.B == Behavior.mmgun ? Behavior.mshot : Behavior.msshot, 8f);
				if (s.B == Behavior.mlgun && ++s.PD % 150 == 0)
					Fire(s, Behavior.mrocket, 6f);
				if (s.B == Behavior.mpgun && ++s.PD % 120 == 0)
					Fire(s, Behavior.hrocket, 5f);
				// A bee spawns when the big virus's PD is a multiple of 90, aimed with Atan2(dx,
				// −dy). A player straight above gives 0, and one straight to the right gives π/2.
				if (s.B == Behavior.bvirus && s.PD % 90 == 0 && player != null)
					Add(null, Behavior.bees, s.L, 1, (float)Math.Atan2(player.L.X - s.L.X, s.L.Y - player.L.Y), Vector2.Zero, Color.Yellow);
				// The blade gives every block it overlaps the plow's V, read through its P, and
				// sets the block's PD to 10.
				if (s.B == Behavior.mpplow)
					foreach (MSprite b in sprites)
						if ((b.B == Behavior.sblock || b.B == Behavior.bblock) && s.Collides(b))
						{
							b.V = s.P.V;
							b.PD = 10;
						}
				// A snake or virus tile is lit (HP 1) only while a snake or virus part overlaps
				// it; the value is recomputed every frame.
				if (s.B == Behavior.mstile || s.B == Behavior.vstile)
					s.HP = sprites.Exists(b => (b.B == Behavior.mshead || b.B == Behavior.msbody || b.B == Behavior.bvirus || b.B == Behavior.svirus) && s.Collides(b)) ? 1 : 0;
			}
			
			// The snake: eight segments follow the head's run, one every 15 frames; once the head has
			// faded out at its hole, a new run starts from there.
			if (head != null && !head.Trash)
			{
				if (head.P == null && head.CM == 0)
					SnakeRun();
				// Segments come at snaketime 15, 30, …, 120. Each is placed at runfrom with runto
				// as its P and CM starting at 0.01.
				if (++snaketime % 15 == 0 && snaketime <= 120)
				{
					MSprite b = Add(runto, Behavior.msbody, runfrom, 0, 0f, Vector2.Zero, Color.OliveDrab);
					b.CM = 0.01f;
					b.UpdateBounding();
				}
			}
			
			// This loop reads sprites.Count on each pass, so it also sees sprites added inside it.
			for (int i = 0; i < sprites.Count; i++)
			{
				MSprite s = sprites[i];
				if (s.Trash || s.HP > 0 || !(s.isamonster || s == player)) continue;
				s.Trash = true;
				// Builds the death sprite directly rather than through Add, which would look up
				// the death kind's texture, so that it reuses the dead sprite's texture, C, L, R
				// and Col.
				sprites.Add(new MSprite(null, s.T, s.C, s.L, Behavior.death, 0, s.R, Vector2.Zero, s.Col));
				// The player scores nothing. Clearing player lets Update return to the menu once
				// the death sprites are gone.
				if (s == player)
				{
					player = null;
					continue;
				}
				// A kill whose Treasure is 5 or more also leaves an upgrade at its L.
				score += s.Treasure();
				if (s.Treasure() >= 5)
					Add(null, Behavior.upgrade, s.L, 0, 0f, Vector2.Zero, Color.Cyan).PD = 600;
			}
		}
		
		protected override void Draw(GameTime gameTime)
		{
			// Clears to black, then draws the sprites in list order, each given the shared offset
			// and scale.
			GraphicsDevice.Clear(Color.Black);
			spriteBatch.Begin();
			foreach (MSprite s in sprites)
				s.Draw(spriteBatch, offset, scale, shield);
			spriteBatch.End();
			base.Draw(gameTime);
		}
	}
}
