/*
 * Checks the overlap rules of BoundingRect, BoundingCircle and MSprite.Collides directly, without
 * running the game. Shapes that only touch never count as colliding.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace MonstersShootinMonsters
{
	public class CollisionTests
	{
		static BoundingRect Rect(float x0, float y0, float x1, float y1)
		{
			return new BoundingRect { Min = new Vector2(x0, y0), Max = new Vector2(x1, y1) };
		}
		
		static BoundingCircle Circle(float x, float y, float r)
		{
			return new BoundingCircle { Center = new Vector2(x, y), Radius = r };
		}
		
		[Fact]
		public void RectanglesCollideOnlyWhenTheyOverlap()
		{
			Assert.True(Rect(0, 0, 10, 10).Collides(Rect(5, 5, 15, 15)));
			// Sharing only the edge at x = 10 does not count as a collision.
			Assert.False(Rect(0, 0, 10, 10).Collides(Rect(10, 0, 20, 10)));
			Assert.False(Rect(0, 0, 10, 10).Collides(Rect(30, 30, 40, 40)));
		}
		
		[Fact]
		public void CircleAgainstRectangle()
		{
			BoundingRect r = Rect(0, 0, 100, 50);
			Assert.True(Circle(50, 25, 5).Collides(r));
			// (105, 55) is √50 ≈ 7.07 from the corner (100, 50), inside radius 8. (108, 58) is
			// √128 ≈ 11.3 away, outside radius 10.
			Assert.True(Circle(105, 55, 8).Collides(r));
			Assert.True(Circle(50, -8, 10).Collides(r));
			Assert.True(r.Collides(Circle(-8, 25, 10)));
			Assert.False(Circle(108, 58, 10).Collides(r));
		}
		
		[Fact]
		public void CirclesTouchingAtTheSumOfTheirRadiiDoNotCollide()
		{
			Assert.False(Circle(0, 0, 2).Collides(Circle(5, 0, 3)));
			Assert.True(Circle(0, 0, 2).Collides(Circle(4.9f, 0, 3)));
		}
		
		[Fact]
		public void SpritesOfDifferentShapesCollide()
		{
			// The textures are null, so the bounds come from kind and L alone. near and far sit
			// 100 and 110 below the block, on either side of contact.
			MSprite block = new MSprite(null, null, Vector2.Zero, new Vector2(1000, 1000), Behavior.sblock, 4, 0f, Vector2.Zero, Color.White);
			MSprite near = new MSprite(null, null, Vector2.Zero, new Vector2(1000, 1100), Behavior.player, 100, 0f, Vector2.Zero, Color.White);
			MSprite far = new MSprite(null, null, Vector2.Zero, new Vector2(1000, 1110), Behavior.player, 100, 0f, Vector2.Zero, Color.White);
			Assert.True(near.Collides(block) && block.Collides(near));
			Assert.False(far.Collides(block) || block.Collides(far));
		}
	}
}
