/*
 * Holds one game object and drives it through its Behavior value B. The constructor derives the
 * role flags from that behavior and builds the collision shapes. Each frame the caller runs
 * Behave. Behave follows any parent sprite, applies the movement for the behavior, adds the
 * velocity, and rebuilds the shapes through UpdateBounding when position or rotation changed.
 * Collides tests the rectangle and circle lists of two sprites against each other, and Draw
 * renders the texture at the world position minus the camera offset. Angles throughout are
 * measured clockwise from straight up, the same convention AngletoVector uses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MonstersShootinMonsters
{
	public class MSprite
	{
		public Texture2D T;
		/// <summary>
		/// Origin within the texture, in pixels. Draw rotates around it, and the default box in
		/// UpdateBounding is placed relative to it after rotating it by R.
		/// </summary>
		public Vector2 C;
		/// <summary>
		/// World position, in units where the arena spans 0 to 4096.
		/// </summary>
		public Vector2 L;
		public Behavior B;
		
		public Color Col;
		
		/// <summary>
		/// Scale multiplier on top of the view scale. Level walls and explosion circles grow with
		/// it.
		/// </summary>
		public float S;
		
		/// <summary>
		/// Collision shapes. UpdateBounding reuses existing entries and only adds more when too few
		/// exist, so shapes are refreshed in place.
		/// </summary>
		public List<BoundingRect> BB;
		public List<BoundingCircle> BS;
		
		public bool isashot;
		public bool isamonster;
		public bool isafixture;
		public bool isalevel;
		public bool isaboss;
		
		/// <summary>
		/// Set to request removal; nothing here resets it after construction.
		/// </summary>
		public bool Trash;
		
		/// <summary>
		/// Besides hit points, reused as a frame counter by menutile and splashscreen, as the walk
		/// frame by plegs, and as the target radius by explosions.
		/// </summary>
		public int HP;
		
		/// <summary>
		/// Rotation in radians, clockwise from up.
		/// </summary>
		public float R;
		private Vector2 TestLoc;
		
		/// <summary>
		/// Velocity added to L once per Behave call.
		/// </summary>
		public Vector2 V;
		/// <summary>
		/// Opacity multiplier on the tint in Draw. Behaviors fade it toward 0, and for the snake
		/// parts it also decides whether they have a collision circle.
		/// </summary>
		public float CM;
		
		public SpriteEffects SE;
		
		/// <summary>
		/// Parent sprite; when set, Behave copies its velocity and usually its position. Several
		/// behaviors read P without a null check, so those sprites must be built with a parent.
		/// </summary>
		public MSprite P;
		
		/// <summary>
		/// Per-behavior counter: chain length, timer, walking stride or snake movement state.
		/// </summary>
		public int PD;
				/// <summary>
				/// Every sprite starts at scale 1 and full opacity. The flags are derived once from
				/// the initial behavior, so a later change of B (as grappled does) only updates
				/// what that code sets itself. UpdateBounding runs last so shapes exist before the
				/// first Behave.
				/// </summary>
				public MSprite(MSprite p, Texture2D t, Vector2 c, Vector2 l, Behavior b, int hp, float r, Vector2 v, Color col)
		{
			T = t;
			C = c;
			L = l; 
			B = b;
			S = 1f;
			CM = 1f;
			R = r;
			
			Col = col;
			
			BB = new List<BoundingRect>();
			BS = new List<BoundingCircle>();
			
			Trash = false;
			
			HP = hp;
			TestLoc = Vector2.Zero;
			
			V = v;
			SE = SpriteEffects.None;
			P = p;
			
			PD = 0;
			
			if (b == Behavior.lsquare || b == Behavior.ldiamond || b == Behavior.lcircle) isalevel = true;
			else isalevel = false;
			
			if (b == Behavior.msmall || b == Behavior.mmedium || b == Behavior.mmring || b == Behavior.mmgun) isamonster = true;
			else if (b == Behavior.mlarge || b == Behavior.mlring || b == Behavior.mlgun || b == Behavior.mshot || b == Behavior.msshot) isamonster = true;
			else if (b == Behavior.bvirus || b == Behavior.svirus) isamonster = true;
			else if (b == Behavior.mshead || b == Behavior.sblock || b == Behavior.bblock) isamonster = true;
			else if (b == Behavior.mplow || b == Behavior.mpplow) isamonster = true;
			else if (b == Behavior.bees) isamonster = true;
			else isamonster = false;
			
			if (b == Behavior.pshot) isashot = true;
			else isashot = false;
			
			// sblock and bblock count as both monsters and fixtures.
			if (b == Behavior.msbody || b == Behavior.sblock || b == Behavior.bblock) isafixture = true;
			else isafixture = false;
			
			// These scale overrides must precede UpdateBounding, since some shapes depend on S.
			if (b == Behavior.death) S = 2f;
			
			if (b == Behavior.svirus) S = 0.5f;
			
			
			UpdateBounding();
		}
		
		/// <summary>
		/// Reward for destroying a monster; any behavior not listed, including rings, guns and
		/// shots, gives 0.
		/// </summary>
		public int Treasure()
		{
			switch (B)
			{
			case Behavior.msmall: return 1;
			case Behavior.mmedium: return 3;
			case Behavior.mlarge: return 7;
			case Behavior.bvirus: return 4;
			case Behavior.svirus: return 1;
			case Behavior.mshead: return 5;
			case Behavior.sblock: return 2;
			case Behavior.bblock: return 6;
			case Behavior.mpplow: return 2;
			case Behavior.mplow: return 4;
			
			}
			return 0;
		}
		
		/// <summary>
		/// Returns true on the first overlap between any of this sprite's shapes and any of the
		/// target's, covering all four rect/circle pairings. If either sprite has no shapes, the
		/// loops do nothing and the result is false.
		/// </summary>
		public bool Collides(MSprite target)
		{
			// First we check for collisions against the target's bounding box
			foreach(BoundingRect r in BB)
			{
				foreach(BoundingRect tr in target.BB)
					if(tr.Collides(r))
						return true;
				
				
				
				// Next let's check if this bounding box is in the CircleList
				foreach(BoundingCircle tc in target.BS)
					if(tc.Collides(r))
						return true;
			}
			
			// Then for this bounding circle
			foreach(BoundingCircle c in BS)	
			{
				// Let's check if the circle is in the RectangleList
				foreach(BoundingRect tr in target.BB)
					if(tr.Collides(c))
						return true;
				
				// Finally we check if the circle is in the CircleList
				foreach(BoundingCircle tc in target.BS)
					if(tc.Collides(c))
						return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Rebuilds BB and BS for the current behavior, position L, rotation R and scale S. Each
		/// case clears the list it doesn't use, grows the other only as needed and overwrites the
		/// coordinates. It must run after L, R, S or B change; Behave does this for L and R.
		/// </summary>
		public void UpdateBounding()
		{
			// CPos is C rotated by R, the same way SpriteBatch rotates around its origin; only the
			// default box uses it. Example: C=(0,10) and R=π/2 give A=-π/2 and CPos=(-10,0).
			Vector2 CPos = C;
			double A;
			
			// calculate the point's location, considering its rotation
			if (R != 0f)
			{
				float ch = C.Length();
				A = Math.Atan2(C.X,C.Y) - R;
				CPos.X = (float)Math.Sin(A) * ch;
				CPos.Y = (float)Math.Cos(A) * ch;
			}
			
			switch (B)
			{
			// no bouding boxes for HUD stuff
			case Behavior.pguns: case Behavior.pgrapple: case Behavior.plegs: case Behavior.background: case Behavior.death: case Behavior.mmgun: case Behavior.mlgun: case Behavior.msgun: case Behavior.mpgun: case Behavior.menu: case Behavior.splashscreen:
				BB.Clear();
				BS.Clear();
				break;
			case Behavior.player:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 44f;
				break;
			case Behavior.pshot: case Behavior.mshot: case Behavior.msshot: case Behavior.bees:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 12f;
				break;
			case Behavior.pgchain: case Behavior.pgchain2: case Behavior.pgchain3:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 8f;
				break;
			case Behavior.grappled: case Behavior.flung:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				// The radius follows the grabbed texture's width; any other width keeps the radius
				// the circle already had.
				switch (T.Width)
				{
					case 64: BS[0].Radius = 26f; break;
					case 128: BS[0].Radius = 48f; break;
					case 512: BS[0].Radius = 42f; break;
					case 2048: BS[0].Radius = 68f; break;
				}
				break;
			// Four walls of a 2048*S square frame, 128*S thick: left, top, right and bottom. The
			// side walls span 128*S to 1920*S, ending where the top and bottom walls begin.
			case Behavior.lsquare:
				BS.Clear();
				while (BB.Count < 4) BB.Add(new BoundingRect());
				BB[0].Min.X = L.X  + 0f;
				BB[0].Min.Y = L.Y + 128f * S;
				BB[0].Max.X = L.X + 128f * S;
				BB[0].Max.Y = L.Y + 1920f * S;
				
				BB[1].Min.X = L.X + 128f * S;
				BB[1].Min.Y = L.Y + 0f;
				BB[1].Max.X = L.X + 1920f * S;
				BB[1].Max.Y = L.Y + 128f * S;
				
				BB[2].Min.X = L.X + 1920f * S;
				BB[2].Min.Y = L.Y + 128f * S;
				BB[2].Max.X = L.X + 2048f * S;
				BB[2].Max.Y = L.Y + 1920f * S;

				BB[3].Min.X = L.X + 128f * S;
				BB[3].Min.Y = L.Y + 1920f * S;
				BB[3].Max.X = L.X + 1920f * S;
				BB[3].Max.Y = L.Y + 2048f * S;
				break;

			case Behavior.msmall:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 26f;
				break;
			case Behavior.mmedium:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 24f;
				break;
			case Behavior.mmring:
				BB.Clear();
				while (BS.Count < 4) BS.Add(new BoundingCircle());
				for (int i = 0; i < 4; i++)
				{
					float ta = i * (float)Math.PI/16f + (float)Math.PI * 3f / 32f + R;
					BS[i].Center.X = L.X + (float)(Math.Sin(ta) * 46);
					BS[i].Center.Y = L.Y - (float)(Math.Cos(ta) * 46);
					BS[i].Radius = 6;
				}
				break;
			
			case Behavior.mlarge: case Behavior.mplow:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 98f;
				break;
			case Behavior.mlring:
				BB.Clear();
				while (BS.Count < 4) BS.Add(new BoundingCircle());
				for (int i = 0; i < 4; i++)
				{
					float ta = i * (float)Math.PI/16f + (float)Math.PI * 3f / 32f + R;
					BS[i].Center.X = L.X + (float)(Math.Sin(ta) * 184);
					BS[i].Center.Y = L.Y - (float)(Math.Cos(ta) * 184);
					BS[i].Radius = 16;
				}
				break;
			case Behavior.upgrade:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 43f;
				break;
			case Behavior.bvirus:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 57f;
				break;
			case Behavior.svirus:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 29f;
				break;
			case Behavior.snakehole:
				BS.Clear();
				if (BB.Count < 1) BB.Add(new BoundingRect());
				BB[0].Min.X = L.X - 128f;
				BB[0].Min.Y = L.Y - 128f;
				BB[0].Max.X = L.X + 128f;
				BB[0].Max.Y = L.Y + 128f;
				break;
			case Behavior.mshead: case Behavior.msbody:
				BB.Clear();
				// No circle while CM is below 1, so a snake part can't collide while fading.
				if (CM < 1)
				{
					BS.Clear();
				}
				else
				{
					if (BS.Count < 1) BS.Add(new BoundingCircle());
					BS[0].Center = L;
					BS[0].Radius = 120f;
				}
				break;
			case Behavior.sblock:
				BS.Clear();
				if (BB.Count < 1) BB.Add(new BoundingRect());
				BB[0].Min.X = L.X - 62f;
				BB[0].Min.Y = L.Y - 62f;
				BB[0].Max.X = L.X + 62f;
				BB[0].Max.Y = L.Y + 62f;
				break;
			case Behavior.bblock:
				BS.Clear();
				if (BB.Count < 1) BB.Add(new BoundingRect());
				BB[0].Min.X = L.X - 124f;
				BB[0].Min.Y = L.Y - 124f;
				BB[0].Max.X = L.X + 124f;
				BB[0].Max.Y = L.Y + 124f;
				break;
			case Behavior.mpplow:
				BS.Clear();
				while (BB.Count < 3) BB.Add(new BoundingRect());
				int shipwidth = 101;
				int nosewidth = 93;
				int shiplength = 132;
				int innerlength = 100;
				int outerwidth = 63;
				if (P.V.X == 0 && P.V.Y < 0)
				{
					R = 0;
					BB[0].Min.X = L.X - shipwidth;
					BB[0].Max.X = L.X + shipwidth;
					BB[0].Min.Y = L.Y - innerlength;
					BB[0].Max.Y = L.Y - outerwidth;
					
					BB[1].Min.X = L.X - shipwidth;
					BB[1].Max.X = L.X - nosewidth;
					BB[1].Min.Y = L.Y - shiplength;
					BB[1].Max.Y = L.Y - innerlength;
					
					BB[2].Min.X = L.X + nosewidth;
					BB[2].Max.X = L.X + shipwidth;
					BB[2].Min.Y = L.Y - shiplength;
					BB[2].Max.Y = L.Y - innerlength;
				}
				if (P.V.X == 0 && P.V.Y > 0)
				{
					R = (float)Math.PI;
					BB[0].Min.X = L.X - shipwidth;
					BB[0].Max.X = L.X + shipwidth;
					BB[0].Min.Y = L.Y + outerwidth;
					BB[0].Max.Y = L.Y + innerlength;
					
					BB[1].Min.X = L.X - shipwidth;
					BB[1].Max.X = L.X - nosewidth;
					BB[1].Min.Y = L.Y + innerlength;
					BB[1].Max.Y = L.Y + shiplength;
					
					BB[2].Min.X = L.X + nosewidth;
					BB[2].Max.X = L.X + shipwidth;
					BB[2].Min.Y = L.Y + innerlength;
					BB[2].Max.Y = L.Y + shiplength;
				}
				if (P.V.Y == 0 && P.V.X > 0)
				{
					R = (float)Math.PI/2;
					BB[0].Min.X = L.X + outerwidth;
					BB[0].Max.X = L.X + innerlength;
					BB[0].Min.Y = L.Y - shipwidth;
					BB[0].Max.Y = L.Y + shipwidth;
					
					BB[1].Min.X = L.X + innerlength;
					BB[1].Max.X = L.X + shiplength;
					BB[1].Min.Y = L.Y - shipwidth;
					BB[1].Max.Y = L.Y - nosewidth;
					
					BB[2].Min.X = L.X + innerlength;
					BB[2].Max.X = L.X + shiplength;
					BB[2].Min.Y = L.Y + nosewidth;
					BB[2].Max.Y = L.Y + shipwidth;
				}
				if (P.V.Y == 0 && P.V.X < 0)
				{
					R = (float)Math.PI*3f/2f;
					BB[0].Min.X = L.X - innerlength;
					BB[0].Max.X = L.X - outerwidth;
					BB[0].Min.Y = L.Y - shipwidth;
					BB[0].Max.Y = L.Y + shipwidth;
					
					BB[1].Min.X = L.X - shiplength;
					BB[1].Max.X = L.X - innerlength;
					BB[1].Min.Y = L.Y - shipwidth;
					BB[1].Max.Y = L.Y - nosewidth;
					
					BB[2].Min.X = L.X - shiplength;
					BB[2].Max.X = L.X - innerlength;
					BB[2].Min.Y = L.Y + nosewidth;
					BB[2].Max.Y = L.Y + shipwidth;
				}
				break;
				
			case Behavior.procket: case Behavior.mrocket: case Behavior.hrocket:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				BS[0].Radius = 22f;
				break;
			case Behavior.pexplosion: case Behavior.mexplosion:
				BB.Clear();
				if (BS.Count < 1) BS.Add(new BoundingCircle());
				BS[0].Center = L;
				// The radius grows with S; Behave raises S until the radius reaches HP.
				BS[0].Radius = S * 185f;
				break;
			default:
				BS.Clear();
			
				// Otherwise we create a rect the size of the sprite
				if (BB.Count < 1) BB.Add(new BoundingRect());
				// One axis-aligned box the size of the unrotated texture, its corner at L minus
				// the rotated origin. With R=0 and C at the texture centre it covers the drawn
				// sprite exactly.
				BB[0].Min = L - CPos;
				BB[0].Max.X = BB[0].Min.X + T.Width;
				BB[0].Max.Y = BB[0].Min.Y + T.Height;
				break;
			}
		}
		
		/// <summary>
		/// Unit vector for an angle clockwise from up in screen coordinates: 0 gives (0,-1) and π/2
		/// gives (1,0).
		/// </summary>
		public Vector2 AngletoVector(float angle)
		{
			Vector2 r = Vector2.Zero;
			r.X = (float)Math.Sin(angle);
			r.Y = (float)(0-Math.Cos(angle));
			return r;
		}
		
		/// <summary>
		/// Advances the sprite one frame and returns the camera offset, which only the player case
		/// changes. For every other behavior the offset is returned unchanged. ploc is the target
		/// position, with Vector2.Zero meaning no target, and speed scales thumbstick movement.
		/// </summary>
		public Vector2 Behave(PlayerIndex Player, Vector2 ploc, Vector2 offset, int screenwidth, int screenheight, float scale, float speed)
		{
			// Previous position and rotation, compared at the end to decide whether shapes need
			// rebuilding.
			Vector2 ol = L;
			float oR = R;
			// A child always copies the parent's velocity, and its position too, except svirus,
			// mshead, msbody and menu, which place themselves.
			if (P != null)
			{
				if (B != Behavior.svirus && B != Behavior.msbody && B != Behavior.mshead && B != Behavior.msbody && B != Behavior.menu)
					L = P.L;
				V = P.V;
			}
			
			// Depending on the behavior of this Sprite;
			switch (B)
			{
			case Behavior.player:
				Vector2 vec = GamePad.GetState(Player).ThumbSticks.Left;
				// Angle of the raw stick, whose up is positive Y, in the clockwise-from-up
				// convention. Y is then flipped for screen space.
				double angle = Math.Atan2(vec.X,vec.Y);
				vec.Y = 0-vec.Y;
				
				vec *= speed;
				L += vec;
				
				// calculating rotation angle
				vec += V;
				// Turns only when stick motion plus velocity is large enough. R is first unwrapped
				// to within π of the target so it turns the short way, then moves a quarter of the
				// gap per frame.
				if (vec.LengthSquared() > 10)
				{
					while (R - angle > Math.PI)
						R -= (float)Math.PI*2f;
					while (angle - R > Math.PI)
						R += (float)Math.PI*2f;
					R = (R * 3f + (float)angle)/4f;
				}
				
				// Decays external velocity; stick movement goes straight into L and is never
				// stored in V.
				V *= 0.7f;
				
				// Maps the player's 0 to 4096 position linearly onto the camera range, so the view
				// reaches each arena edge when the player does. Example: scale 1, width 1280 and
				// L.X 2048 give 2048*2816/4096 = 1408.
				offset.X = L.X / 4096f * (4096f * scale - screenwidth) / scale;
				offset.Y = L.Y / 4096f * (4096f * scale - screenheight) / scale;
				break;
			case Behavior.pguns:
				Vector2 vec2 = GamePad.GetState(Player).ThumbSticks.Right;
				double angle2 = Math.Atan2(vec2.X,vec2.Y);
				// Dead zone: the stick must be more than half deflected to re-aim.
				if (vec2.LengthSquared() > 0.25)
				R = (float)angle2;
				break;
			case Behavior.pshot: case Behavior.mshot: case Behavior.msshot:
				// Shots are removed 512 units inside the 4096 arena edges.
				if (L.X < 512f || L.X > 3584f || L.Y < 512f || L.Y > 3584f)
					Trash = true;
				break;
			case Behavior.bees:
				if (L.X < 512f || L.X > 3584f || L.Y < 512f || L.Y > 3584f)
					Trash = true;
				if (ploc != Vector2.Zero)
				{
				// Homing: R is unwrapped to within π of the bearing to the target, then turns by
				// 0.05 rad per frame. The speed stays fixed at 5 along the new heading.
				double angle3 = Math.Atan2(ploc.X - L.X,L.Y - ploc.Y);
				while (angle3 - R > Math.PI)
					R += (float)Math.PI*2f;
				while (angle3 - R < -Math.PI)
					R -= (float)Math.PI*2f;
				if (R > angle3) R-=0.05f;
				if (R < angle3) R+=0.05f;
				}
				V=AngletoVector(R) * 5f;
				break;
			case Behavior.hrocket:
				if (L.X < 512f || L.X > 3584f || L.Y < 512f || L.Y > 3584f)
					Trash = true;
				if (ploc != Vector2.Zero)
				{
				// Same homing as bees with a slower 0.02 rad turn.
				double angle3 = Math.Atan2(ploc.X - L.X,L.Y - ploc.Y);
				while (angle3 - R > Math.PI)
					R += (float)Math.PI*2f;
				while (angle3 - R < -Math.PI)
					R -= (float)Math.PI*2f;
				if (R > angle3) R-=0.02f;
				if (R < angle3) R+=0.02f;
				}
				V=AngletoVector(R) * 5f;
				break;
			case Behavior.pgrapple:
				// The triggers spin the grapple at up to 1/7 rad per frame each way.
				R += GamePad.GetState(Player).Triggers.Right / 7f;
				R -= GamePad.GetState(Player).Triggers.Left / 7f;
				break;
			case Behavior.death:
				// Spins faster the larger its Y and fades 0.03 per frame, so from CM 1 it is
				// trashed after 34 frames. It goes sooner if it leaves the margin around the view.
				R += (L.Y - 512f) / 1024f;
				CM -= 0.03f;
				if (CM < 0)
				{
					CM = 0;
					Trash = true;
				}
				if (L.X < offset.X - 100 || L.Y < offset.Y - 100 || L.X > offset.X + 1500 || L.Y > offset.Y + 1200)
				{
					CM = 0;
					Trash = true;
				}
				break;
			case Behavior.msmall:
				if (ploc != Vector2.Zero)
				{
				// Faces and walks toward the target at 4 units per frame; the length check avoids
				// dividing by zero when already on it. mmedium and mlarge chase the same way at
				// 1.5 and 0.625 without turning.
				Vector2 vec3 = ploc - L;
				double angle3 = Math.Atan2(vec3.X,(0-vec3.Y));
				R = (float)angle3;
				if (vec3.LengthSquared() > 0)
				{
					vec3 /= vec3.Length();
					L += vec3 * 4f;
				}
				}
				// Velocity decays by 20% per frame.
				V *= 0.8f;
				break;
			case Behavior.mmedium:
				if (ploc != Vector2.Zero)
				{
				Vector2 vec3 = ploc - L;
				if (vec3.LengthSquared() > 0)
				{
					vec3 /= vec3.Length();
					L += vec3 * 1.5f;
				}
				}
				V *= 0.8f;
				break;
			case Behavior.mmring:
				R += 0.1f;
				break;
			case Behavior.mmgun: case Behavior.mlgun: case Behavior.msgun: case Behavior.mpgun:
				if (ploc != Vector2.Zero)
				{
				Vector2 vec3 = ploc - L;
				double angle3 = Math.Atan2(vec3.X,(0-vec3.Y));
				R = (float)angle3;
				}
				// msgun mirrors its parent's opacity, so P must be set.
				if (B == Behavior.msgun)
				CM = P.CM;
				break;
			case Behavior.mlarge:
				if (ploc != Vector2.Zero)
				{
				Vector2 vec3 = ploc - L;
				if (vec3.LengthSquared() > 0)
				{
					vec3 /= vec3.Length();
					L += vec3 * 0.625f;
				}
				}
				V *= 0.8f;
				break;
			case Behavior.mlring:
				R += 0.05f;
				break;
			case Behavior.menu:
				// Takes the parent's colour only while its HP equals the parent's HP.
				if (P != null)
				if (P.HP == HP)
				{
					Col = P.Col;
				}
				break;
			case Behavior.menutile:
				// HP cycles from 2047 down to 0. Above 256 the tint eases one step per frame
				// toward grey 64; otherwise it eases toward a colour from position at alpha 128.
				// Example: L=(512,256) gives R=80, G=64 and B=255-40-32=183.
				HP--;
				if (HP < 0)
					HP += 2048;
				if (HP > 256)
				{
					if (Col.R > 64)		Col.R -= 1;
					if (Col.R < 64)		Col.R += 1;
					if (Col.G > 64)		Col.G -= 1;
					if (Col.G < 64)		Col.G += 1;
					if (Col.B > 64)		Col.B -= 1;
					if (Col.B < 64)		Col.B += 1;
					if (Col.A > 64)		Col.A -= 1;
					if (Col.A < 64)		Col.A += 1;
				}
				else
				{
					Color c = Color.White;
					c.R = (byte)((L.X / 8f + L.Y / 16f) % 256f);
					c.G = (byte)((L.X / 16f + L.Y / 8f) % 256f);
					c.B = (byte)(255 - c.R/2 - c.G/2);
					
					if (Col.R > c.R)		Col.R -= 1;
					if (Col.R < c.R)		Col.R += 1;
					if (Col.G > c.G)		Col.G -= 1;
					if (Col.G < c.G)		Col.G += 1;
					if (Col.B > c.B)		Col.B -= 1;
					if (Col.B < c.B)		Col.B += 1;
					if (Col.A > 128)		Col.A -= 1;
					if (Col.A < 128)		Col.A += 1;
				}
				break;
			case Behavior.btile:
				// Eases each channel one step per frame toward 64.
				if (Col.R > 64)		Col.R -= 1;
				if (Col.R < 64)		Col.R += 1;
				if (Col.G > 64)		Col.G -= 1;
				if (Col.G < 64)		Col.G += 1;
				if (Col.B > 64)		Col.B -= 1;
				if (Col.B < 64)		Col.B += 1;
				if (Col.A > 64)		Col.A -= 1;
				if (Col.A < 64)		Col.A += 1;
				break;
			case Behavior.mstile:
				// Eases toward a dimmer target at HP 0 and a brighter one otherwise, one step per
				// frame.
				if (HP == 0)
				{
					if (Col.R > 64)		Col.R -= 1;
					if (Col.R < 64)		Col.R += 1;
					if (Col.G > 128)		Col.G -= 1;
					if (Col.G < 128)		Col.G += 1;
					if (Col.B > 64)		Col.B -= 1;
					if (Col.B < 64)		Col.B += 1;
					if (Col.A > 128)		Col.A -= 1;
					if (Col.A < 128)		Col.A += 1;
				}
				else
				{
					if (Col.R > 64)		Col.R -= 1;
					if (Col.R < 64)		Col.R += 1;
					if (Col.G > 192)		Col.G -= 1;
					if (Col.G < 192)		Col.G += 1;
					if (Col.B > 64)		Col.B -= 1;
					if (Col.B < 64)		Col.B += 1;
					if (Col.A > 192)		Col.A -= 1;
					if (Col.A < 192)		Col.A += 1;
				}
				break;
			case Behavior.vstile:
				if (HP == 0)
				{
					if (Col.R > 128)		Col.R -= 1;
					if (Col.R < 128)		Col.R += 1;
					if (Col.G > 64)		Col.G -= 1;
					if (Col.G < 64)		Col.G += 1;
					if (Col.B > 96)		Col.B -= 1;
					if (Col.B < 96)		Col.B += 1;
					if (Col.A > 128)		Col.A -= 1;
					if (Col.A < 128)		Col.A += 1;
				}
				else
				{
					if (Col.R > 192)		Col.R -= 1;
					if (Col.R < 192)		Col.R += 1;
					if (Col.G > 64)		Col.G -= 1;
					if (Col.G < 64)		Col.G += 1;
					if (Col.B > 128)		Col.B -= 1;
					// Blue only rises on frames where alpha is even.
					if (Col.B < 128 && Col.A % 2 == 0)		Col.B += 1;
					if (Col.A > 192)		Col.A -= 1;
					if (Col.A < 192)		Col.A += 1;
				}
				break;
			case Behavior.pgchain:
				// The link moves 15 units further along the parent's facing each frame, offset 29
				// units to its left. Example: PD=3 after the increment places it 75 units ahead.
				PD++;
				Vector2 vec5 = AngletoVector(P.R);
				Vector2 across = AngletoVector(P.R + (float)Math.PI/2);
				L = P.L + vec5 * (PD + 2) * 15f - across * 29f;
				R = P.R;
				break;
				
				
			case Behavior.pgchain2:
				// Same placement as pgchain, but PD is not advanced, so the length stays fixed.
				vec5 = AngletoVector(P.R);
				across = AngletoVector(P.R + (float)Math.PI/2);
				L = P.L + vec5 * (PD + 2) * 15f - across * 29f;
				R = P.R;
				break;
				
				
			case Behavior.pgchain3:
				// Placed along its own R, then R eases toward the parent's, weighting the old R by
				// PD and the parent's by 2, so longer links lag more. Example: PD=6 closes a
				// quarter of the gap per frame.
				vec5 = AngletoVector(R);
				across = AngletoVector(R + (float)Math.PI/2);
				L = P.L + vec5 * PD * 15f - across * 29f;
				while (R - P.R > Math.PI) R -= (float)Math.PI*2f;
				while (P.R - R > Math.PI) R += (float)Math.PI*2f;
				R = (R * PD + P.R * 2f) / (PD + 2);
				break;
			case Behavior.grappled:
				// Rides the parent and turns by a quarter of the parent's rotation relative to the
				// grandparent, so P and P.P must both be set.
				L = P.L;
				R += (P.R - P.P.R) / 4f;
				// Releasing both triggers flings it: it detaches and keeps this frame's movement
				// as its velocity.
				if (GamePad.GetState(Player).Triggers.Right < 0.1 && GamePad.GetState(Player).Triggers.Left < 0.1)
				{
					B = Behavior.flung;
					P = null;
					V = L - ol;
					isashot = true;
				}
				// Counts down; at 0 it becomes a shot even while still held.
				PD--;
				if (PD < 0)
				{
					PD = 0;
					isashot = true;
				}
				break;
			case Behavior.flung:
				// Flung objects are trashed only outside the full 0 to 4096 arena.
				if (L.X > 4096 || L.X < 0 || L.Y > 4096 || L.Y < 0)
					Trash = true;
				break;
			case Behavior.upgrade:
				// Opacity pulses between 0.25 and 0.75 with a 60-frame period while PD counts
				// down; removal happens when PD reaches exactly 0.
				CM = (float)Math.Sin(PD % 60 * Math.PI / 30) / 4f + 0.5f;
				PD--;
				if (PD == 0)
					Trash = true;
				break;
			case Behavior.plegs:
				vec = GamePad.GetState(Player).ThumbSticks.Left;
				vec.Y = 0-vec.Y;
				
				vec *= speed;
				// Stride counter: each 20 units of movement advances HP through walk frames 0 to
				// 2, and HP 3 means standing.
				int walk = (int)vec.Length();
				if (walk > 0)
				{
				PD -= walk;
				if (PD < 0)
				{
					PD += 20;
					HP = (HP + 1) % 3;
				}
				}
				else HP = 3;
				R = P.R;
				break;
			case Behavior.bvirus:
				// Wobbles by at most 0.2 rad, about 63 frames per cycle.
				R = (float)Math.Sin(PD/10d) / 5f;
				PD += 1;
				break;
			case Behavior.svirus:
				R = (float)Math.Sin(PD/10d) / 5f;
				PD += 1;
				break;
			// Snake movement toward P.L as a state machine in PD. States 1 to 4 move straight up,
			// down, left or right at 8 units per frame, and 5 to 8 are turning arcs. The states
			// only run while L differs from P.L.
			case Behavior.mshead: case Behavior.msbody:
			if (P != null)
			{
				if (L != P.L)
				switch (PD)
				{
					case 1:
					R = 0;
					L.Y -= 8;
					// Within 256 units of the target row, it starts turning toward the target's
					// side. The arc radius of 8/0.0315, about 254 units, matches that distance.
					if (L.Y < P.L.Y + 256)
					{
						if (L.X > P.L.X) PD = 7;
						if (L.X < P.L.X) PD = 8;
					}
					if (L.Y <= P.L.Y)
					{
						L.Y = P.L.Y;
						PD = 0;
						P = null;
						CM = .99f;
					}
				break;
					case 2:
					R = (float)Math.PI;
					L.Y += 8;
					if (L.Y > P.L.Y - 256)
					{
						if (L.X > P.L.X) PD = 8;
						if (L.X < P.L.X) PD = 7;
					}
					if (L.Y >= P.L.Y)
					{
						L.Y = P.L.Y;
						PD = 0;
						P = null;
						CM = .99f;
					}
				break;
					case 3:
					R = (float)Math.PI * (3f/2f);
					L.X -= 8;
					if (L.X < P.L.X + 256)
					{
						if (L.Y > P.L.Y) PD = 6;
						if (L.Y < P.L.Y) PD = 5;
					}
					if (L.X <= P.L.X)
					{
						L.X = P.L.X;
						PD = 0;
						P = null;
						CM = .99f;
					}
				break;
					case 4:
					R = (float)Math.PI / 2f;
					L.X += 8;
					if (L.X > P.L.X - 256)
					{
						if (L.Y > P.L.Y) PD = 5;
						if (L.Y < P.L.Y) PD = 6;
					}
					if (L.X >= P.L.X)
					{
						L.X = P.L.X;
						PD = 0;
						P = null;
						CM = .99f;
					}
				break;
					case 5:
					{
						bool side = (L.X > P.L.X);
						R -= 0.0315f; // 2pi / 200
						L.X += (float)Math.Sin(R) * 8;
						L.Y -= (float)Math.Cos(R) * 8;
						// The arc ends on crossing the target's column: it snaps to that column
						// and goes straight toward the target.
						if (side != (L.X > P.L.X))
						{
							L.X = P.L.X;
							if (L.Y < P.L.Y) PD = 2;
							if (L.Y > P.L.Y) PD = 1;
						}
					}
				break;
					case 6:
					{
						bool side = (L.X > P.L.X);
						R += 0.0315f; // 2pi / 200
						L.X += (float)Math.Sin(R) * 8;
						L.Y -= (float)Math.Cos(R) * 8;
						if (side != (L.X > P.L.X))
						{
							L.X = P.L.X;
							if (L.Y < P.L.Y) PD = 2;
							if (L.Y > P.L.Y) PD = 1;
						}
					}
				break;
					case 7:
					{
						bool side = (L.Y > P.L.Y);
						R -= 0.0315f; // 2pi / 200
						L.X += (float)Math.Sin(R) * 8;
						L.Y -= (float)Math.Cos(R) * 8;
						if (side != (L.Y > P.L.Y))
						{
							L.Y = P.L.Y;
							if (L.X < P.L.X) PD = 4;
							if (L.X > P.L.X) PD = 3;
						}
					}
				break;
					case 8:
					{
						bool side = (L.Y > P.L.Y);
						R += 0.0315f; // 2pi / 200
						L.X += (float)Math.Sin(R) * 8;
						L.Y -= (float)Math.Cos(R) * 8;
						if (side != (L.Y > P.L.Y))
						{
							L.Y = P.L.Y;
							if (L.X < P.L.X) PD = 4;
							if (L.X > P.L.X) PD = 3;
						}
					}
				break;
				}
			}
			// CM below 1 means fading. With no parent it fades out 0.035 per frame, and a body
			// part is trashed at 0. With a parent it fades in facing the target along the larger
			// axis, and at full opacity picks the straight state toward it.
			if (CM < 1)
			if (P == null)
			{
				CM -= 0.035f;
				if (CM < 0)
				{
					CM = 0;
					if (B == Behavior.msbody)
					Trash = true;
				}
			}
			else
			{
				CM += 0.035f;
				if (CM > 1) CM = 1;
				if (Math.Abs(P.L.X - L.X) > Math.Abs(P.L.Y - L.Y))
				{
					if (L.X > P.L.X)
						if (CM == 1)
						PD = 3;
						else
						R = (float)Math.PI * (3f/2f);
					if (L.X < P.L.X)
						if (CM == 1)
						PD = 4;
						else
						R = (float)Math.PI / 2f;
				}
				else
				{
					if (L.Y > P.L.Y)
						if (CM == 1)
						PD = 1;
						else
						R = 0;
					if (L.Y < P.L.Y)
						if (CM == 1)
						PD = 2;
						else
						R = (float)Math.PI;
				}
			}
			break;
			case Behavior.splashscreen:
			if (HP <= 0)
			{
				Trash = true;
			}
			else
			{
				HP--;
				int h;
				// HP counts down from at most 384: brightness ramps up over HP 384 to 257, holds
				// at 255 from 256, then fades out below 128. A starting HP above 384 gives a
				// negative value that wraps when cast to byte.
				if (HP < 128) h = (HP * 2);
				else if (HP <= 256) h = 255;
				else h = (384 - HP)*2;
				
				Col.R=(byte)h;
				Col.G=(byte)h;
				Col.B=(byte)h;
			}
			break;
			case Behavior.mplow:
				// While PD counts down, subtracting V cancels the L += V after the switch, so the
				// sprite holds position.
				if (PD > 0)
				{
					PD -= 1;
					L -= V;
				}
				break;
			case Behavior.sblock: case Behavior.bblock:
				// Keeps full speed while PD counts down, then slows by 20% per frame.
				if (PD > 0)
				{
					PD -= 1;
				}
				else
				{
					V *= 0.8f;
				}
				break;
			case Behavior.pexplosion: case Behavior.mexplosion:
				// Grows 0.02 per frame until the radius S*185 reaches HP, calling UpdateBounding
				// itself because the check below only sees L and R. It then fades 0.04 per frame
				// and is trashed after 26 frames. Example: HP 370 stops growth at S 2, 50 frames
				// from S 1.
				if (S < HP/185f)
				{
					S += 0.02f;
					UpdateBounding();
				}
				else
				{
				CM -= 0.04f;
				if (CM < 0)
					{
						CM = 0;
						Trash = true;
					}
				}
				break;
			}
			
			// Velocity is applied after every behavior, including those that set L from the
			// parent.
			L += V;
			
			// Update our bounding to incorporate new position/rotation
			if (ol != L || oR != R) UpdateBounding();
			
			return offset;
		}
		
		/// <summary>
		/// Draws at (L - offset)*scale with C as the origin, so the sprite rotates about C. The
		/// tint is multiplied by CM for fading, S scales on top of the view scale, and nothing is
		/// drawn when T is null.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch, Vector2 offset, float scale, Texture2D Shield)
		{
			Vector2 Pos = L - offset;
			
			// If this sprite ever strays from it's CenterOfMass (like a twin-star sprite),
			// re-calculate the CenterOfMass' position
			Vector2 CPos = C;
			
			if (R != 0f)
			{
				float ch = C.Length();
				double A = Math.Atan2(C.X,C.Y) - R;
				CPos.X = (float)Math.Sin(A) * ch;
				CPos.Y = (float)Math.Cos(A) * ch;
			}
			
			if (T != null)
				spriteBatch.Draw(T, Pos*scale, null, Col * CM, R, C, scale*S, SE, 0f);
			
			if (TestLoc != Vector2.Zero)
			{
				if (T != null)
					spriteBatch.Draw(T, (TestLoc - offset)*scale, null, Col * CM, 0f, Vector2.Zero, 0.5f, SE, 0f);
			}
		}
	}
}
