/*
 * A static image such as a menu or result screen. It registers itself as a soft sprite on
 * construction, so Manager updates and draws it and ClearAllSprites drops it, and it draws its
 * single frame without effects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Bomberman.Sprites
{
  //Simple Sprite
  //Graphic only, no mechanic use
  public class Simple : Sprite
  {
    public Simple(Texture2D texture, Vector2 position, Point frameSize)
      : base(texture, position, frameSize, new BoundingBox(), new Point(0, 0), new Point(0, 0))
    {
      Manager.AddSoftSprite(this);
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
    }

    public override void Destroy()
    {
      Manager.RemoveSoftSprite(this);
      base.Destroy();
    }

    public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
    {
      spriteBatch.Draw(textureImage, position,
                new Rectangle(currentFrame.X * frameSize.X, currentFrame.Y * frameSize.Y,
                  frameSize.X, frameSize.Y),
                  Color.White, 0f, new Vector2(0, 0), 1.0f, SpriteEffects.None, depth);
      base.Draw(gameTime, spriteBatch);
    }
  }
}
