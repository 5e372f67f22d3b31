/*
 * A pickup left behind by a destroyed block. The items value chooses its column on the itemPanels
 * sheet. It joins the Manager's soft sprites when built, and on Destroy it leaves that list and
 * plays the Item cue. AniSets is a plain holder of an asset name, frame size, sheet size and frame
 * delay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bomberman.Sprites
{
    class AniSets
    {
        public string assetName;
        public Point frameSize;
        public Point sheetSize;
        public int delay;
        public AniSets(string assetName, Point frameSize, Point sheetSize, int delay)
        {
            this.assetName = assetName;
            this.frameSize = frameSize;
            this.sheetSize = sheetSize;
            this.delay = delay;
        }
    }
    internal class ItemPanel : Sprite
    {
        public items type;
        /// <summary>
        /// Block.Destroy passes values 0 to 5, so each item type maps straight to one 64 px column
        /// on row 0.
        /// </summary>
        public ItemPanel(items type, Vector2 position)
            : base(Game1.itemPanels, position, new Point(64, 64),
                 new BoundingBox(new Vector3(position, 0),
                   new Vector3(position, 0) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0)),
                 new Point((int)type, 0),
                 new Point(2, 1), 50)
        {
            this.type = type;
            // Being soft, the panel is handled separately from blocks and hard bombs.
            Manager.AddSoftSprite(this);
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
            Manager.RemoveSoftSprite(this);
            Game1.soundBank.PlayCue("Item");
        }
    }
}
