/*
 * A field tile drawn from the shared blocks sheet. Fixed blocks use column 0 and destroyable ones
 * column 1, and Game1.blockStyle picks the row. It joins the Manager's hard sprites when it is
 * built. On Destroy it may leave an item panel at its spot before leaving the hard list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bomberman.Sprites
{
    internal class Block : Sprite
    {
        public bool destroyable;
        /// <summary>
        /// The 64 by 64 frame selects the source cell on the sheet, while the bounding box covers
        /// only one tileWidth by tileHeight cell at the given position.
        /// </summary>
        public Block(bool destroyable, Vector2 position)
            : base(Game1.blocks, position, new Point(64, 64),
                 new BoundingBox(new Vector3(position, 0),
                   new Vector3(position, 0) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0))
                 , new Point(destroyable ? 1 : 0, 0),
                 new Point(2, 1), 50)
        {
            // The style overrides the row of 0 given to the base constructor, so every block
            // shares the same look.
            this.currentFrame.Y = Game1.blockStyle;
            this.destroyable = destroyable;
            Manager.AddHardSprite(this);
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(textureImage, position,
                        new Rectangle(currentFrame.X * frameSize.X,
                                      currentFrame.Y * frameSize.Y,
                        frameSize.X, frameSize.Y),
                        Color.White, 0, new Vector2(0, 0), 1, SpriteEffects.None, depth);
            base.Draw(gameTime, spriteBatch);
        }
        public override void Destroy()
        {
            // Next(10) yields 0 to 9. Values 0 to 6 (70%) drop one of items 0 to 2, 7 (10%) drops
            // one of items 3 to 5, and 8 or 9 (20%) drop nothing.
            var kind = Game1.rand.Next(10);
            if (kind < 7)
            {
                kind = Game1.rand.Next(3);
                // The panel registers itself with the Manager.
                new ItemPanel((items)kind, position);
            }
            else
            {
                if (kind < 8)
                {
                    kind = Game1.rand.Next(3, 6);
                    new ItemPanel((items)kind, position);
                }
            }

            Manager.RemoveHardSprite(this);
        }
    }
}
