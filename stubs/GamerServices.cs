// Stand-in for XNA's Xbox LIVE gamer services (Microsoft.Xna.Framework.GamerServices), which
// MonoGame does not carry. MSprite.cs imports the namespace and uses nothing from it.
namespace Microsoft.Xna.Framework.GamerServices
{
}
