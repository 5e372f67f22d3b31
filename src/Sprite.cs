/*
 * Abstract base for every drawn game object: it holds the texture, position, sprite-sheet frame
 * data, bounding box, frame timing and per-step movement that subclasses read and change.
 * Subclasses override Update, Draw, Move and Destroy, and call base.Update so that depth keeps
 * following the vertical position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bomberman
{
    public abstract class Sprite
    {
        //Texture
        public Texture2D textureImage;

        //Position
        public Vector2 position;

        //Animation Frame Width and Height
        protected Point frameSize;

        //Bounding Box
        public BoundingBox box;

        //Current Animation Frame
        public Point currentFrame;

        //Animation SpriteSheet Width and Height
        public Point sheetSize;

        //Timing Variables
        public double timeOfLastFrame = 0;
        public int millisecondsPerFrame;

        //Movement
        public Vector2 deltaMove;

        //Sprite Effects
        public SpriteEffects effects;

        /// <summary>
        /// Without an explicit frame delay, the animation steps every 16 ms.
        /// </summary>
        public Sprite(Texture2D textureImage, Vector2 position, Point frameSize, BoundingBox box, Point currentFrame, Point sheetSize) : this(textureImage, position, frameSize, box, currentFrame, sheetSize, 16)
        { }
        public float depth = 0;

        public Sprite(Texture2D textureImage, Vector2 position, Point frameSize, BoundingBox box, Point currentFrame, Point sheetSize, int millisecondsPerFrame)
        {
            this.textureImage = textureImage;
            this.position = position;
            this.frameSize = frameSize;
            this.box = box;
            this.currentFrame = currentFrame;
            this.sheetSize = sheetSize;
            this.millisecondsPerFrame = millisecondsPerFrame;
        }

        /// <summary>
        /// Depth is the Y position as a fraction of the 600 px back buffer. For example, Y = 300
        /// gives 0.5, so sprites lower on screen get a larger layer depth.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            this.depth = this.position.Y / Game1.graphics.PreferredBackBufferHeight;
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }
        public virtual void Move(GameTime gameTime)
        {
        }
        public virtual void Destroy()
        {
        }

    }
}
