/*
 * Names the sprite kinds that Game1 switches on for texture size, stage layout, movement and
 * combat. Rules reassigns a caught monster's kind to grappled.
 */
namespace MonstersShootinMonsters
{
	public enum Behavior
	{
		splashscreen, menu, menutile, background,
		lsquare, ldiamond, lcircle, btile, mstile, vstile,
		player, plegs, pguns, pgrapple, pshot, procket, pexplosion,
		pgchain, pgchain2, pgchain3, grappled, flung, death, upgrade,
		msmall, mmedium, mmring, mmgun, mlarge, mlring, mlgun, mshot, mrocket, mexplosion,
		snakehole, mshead, msbody, msgun, msshot,
		bvirus, svirus, bees,
		mplow, mpplow, mpgun, hrocket, sblock, bblock
	}
}
