/*
 * A single tile of a bomb blast that acts on whatever it lands on the moment it is built and
 * spreads by constructing further Explosion tiles. The constructor checks the first hard sprite it
 * overlaps. A block or bomb stops the spread at that tile; anything else is destroyed, and the
 * tile registers itself as hard and recurses one tile further with a lower blast level. Every tile
 * of one blast carries the same timeBoomed, and Update destroys it once timeTillHarmless has
 * passed.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bomberman.Sprites
{
  internal class Explosion : Sprite
  {
    private double timeBoomed;
    /// <summary>
    /// Milliseconds after timeBoomed until Update destroys the tile; the block and bomb cases set
    /// it to zero.
    /// </summary>
    private int timeTillHarmless = 500;

    public Explosion(Vector2 position, direction direction, int blastLevel, double timeBoomed)
      : base(Game1.explosion, position, new Point(64, 64), new BoundingBox(new Vector3(position, 0.0f), new Vector3(position, 0.0f) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0.0f)), new Point(0, 0), new Point(2, 1), 50)
    {
      this.timeBoomed = timeBoomed;
      //Hard collisions
      Object collider = Manager.HardCollision(this);
      // Hitting a block ends this arm: the zero frame size makes the tile draw nothing,
      // destroyable blocks are removed, and no recursion happens.
      if (collider is Block)
      {
        timeTillHarmless = 0;
        frameSize = new Point(0, 0);
        if (((Block)collider).destroyable) ((Block)collider).Destroy();
      }
      else if (collider is Bomb)
      {
        timeTillHarmless = 0;
        frameSize = new Point(0, 0);
        ((Bomb)collider).Destroy();
      }
      else
      {
        // Other explosions are not destroyed, so overlapping blasts coexist.
        if (collider != null && !(collider is Explosion))
        {
          ((Sprite)collider).Destroy();
        }
        // Registered only in this branch, so tiles that hit a block or bomb are never returned by
        // HardCollision.
        Manager.AddHardSprite(this);

        //Explosion recursive
        RecursiveExplosion(blastLevel, direction);
        Object colliderS = Manager.SoftCollision(this);
        if (colliderS is ItemPanel)
        {
            ((ItemPanel)colliderS).Destroy();
        }
      }
    }

    public override void Update(GameTime gameTime)
    {
      if (timeOfLastFrame + millisecondsPerFrame < gameTime.TotalGameTime.TotalMilliseconds)
      {
        timeOfLastFrame = gameTime.TotalGameTime.TotalMilliseconds;
        if (sheetSize.X > 0) currentFrame.X = (currentFrame.X + 1) % sheetSize.X;
      }
      // With timeBoomed 1000 and the default 500, the tile is destroyed on the first Update after
      // 1500 ms of game time. Because timeBoomed is shared, all tiles of one blast vanish
      // together.
      if (timeBoomed + timeTillHarmless < gameTime.TotalGameTime.TotalMilliseconds) Destroy();
      base.Update(gameTime);
    }

    public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
    {
      effects = SpriteEffects.None;

      if (sheetSize.Y == 1)
      {
        if (deltaMove.Y < 0) effects = SpriteEffects.FlipVertically;
      }

      if (sheetSize.Y == 2)
      {
        if (deltaMove.Y < 0) currentFrame.Y = 1;
        else currentFrame.Y = 0;
      }

      if (deltaMove.X < 0) effects |= SpriteEffects.FlipHorizontally;
      if (sheetSize.X == 0) effects = SpriteEffects.None;

      spriteBatch.Draw(textureImage, position,
                new Rectangle(currentFrame.X * frameSize.X, currentFrame.Y * frameSize.Y,
                  frameSize.X, frameSize.Y),
                  Color.White, 0f, new Vector2(0, 0), 1.0f, effects, depth);
      base.Draw(gameTime, spriteBatch);
    }

    public override void Destroy()
    {
      Manager.RemoveHardSprite(this);
      base.Destroy();
    }

    /// <summary>
    /// Each call spawns the next tile one stride (tile size plus one) away with blastLevel - 1, in
    /// the given direction, or in all four for direction.all. A level-2 blast from direction.all
    /// gives arms of two tiles: level-1 children, then level-0 grandchildren that stop.
    /// </summary>
    private void RecursiveExplosion(int blastLevel, direction direction)
    {
      if (blastLevel > 0)
      {
        if (direction == direction.all || direction == direction.up)
          new Explosion(position + new Vector2(0, Game1.tileHeight + 1), Bomberman.direction.up, blastLevel - 1, timeBoomed);
        if (direction == direction.all || direction == direction.down)
          new Explosion(position - new Vector2(0, Game1.tileHeight + 1), Bomberman.direction.down, blastLevel - 1, timeBoomed);
        if (direction == direction.all || direction == direction.left)
          new Explosion(position - new Vector2(Game1.tileWidth + 1, 0), Bomberman.direction.left, blastLevel - 1, timeBoomed);
        if (direction == direction.all || direction == direction.right)
          new Explosion(position + new Vector2(Game1.tileWidth + 1, 0), Bomberman.direction.right, blastLevel - 1, timeBoomed);
      }

    }
  }
}
