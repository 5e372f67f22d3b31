/*
 * A dropped bomb that animates, starts soft so its bomber can stand on it, and turns hard once the
 * hard collision check stops returning that bomber. It explodes 2500 ms after being dropped, or
 * when a slide runs into an Explosion. A kick sets a per-update step that moves it until something
 * hard blocks it, and then it snaps to the grid. Destroy takes it off whichever Manager list holds
 * it, gives the bomber back a bomb slot and spawns an Explosion. Clearing bomber makes any later
 * Destroy do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bomberman.Sprites
{
    internal class Bomb : Sprite
    {
        public double timeDropped;
        private Bomber bomber;
        private int timeTillBoom = 2500;
        private bool soft =true;
        private float kickedSpeed = 4;
        private direction direction = direction.none;
        public Bomb(Bomber bomber, Vector2 position, double timeDropped)
            : base(Game1.bombWait, position, new Point(64, 64),
                 new BoundingBox(new Vector3(position, 0),
                   new Vector3(position, 0) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0)),
                 new Point(0, 0),
                 new Point(2, 1), 50)
        {
            this.timeDropped = timeDropped;
            this.bomber = bomber;
            Manager.AddSoftSprite(this);
            Game1.soundBank.PlayCue("Drop");
        }
        public override void Update(GameTime gameTime)
        {
            // Every 50 ms the frame column cycles through 0 and 1 on the two-frame sheet. The
            // guard keeps the modulo from dividing by zero.
            if (timeOfLastFrame + millisecondsPerFrame < gameTime.TotalGameTime.TotalMilliseconds)
            {
                timeOfLastFrame = gameTime.TotalGameTime.TotalMilliseconds;
                if (sheetSize.X > 0) currentFrame.X = (currentFrame.X + 1) % sheetSize.X;
            }
            if (soft)
            {
                // The switch happens once, so the bomb is never in both lists. After it, players
                // other than the bomber collide with it.
                if(Manager.HardCollision(this) != bomber)
                {
                    soft = false;
                    Manager.RemoveSoftSprite(this);
                    Manager.AddHardSprite(this);
                }
            }
            // Example: a bomb dropped at 10000 ms is destroyed on the first Update after 12500 ms.
            if (timeDropped + timeTillBoom < gameTime.TotalGameTime.TotalMilliseconds)
                Destroy();
            if (deltaMove.X != 0 || deltaMove.Y != 0) Move(gameTime);
            base.Update(gameTime);
        }
        public override void Move(GameTime gameTime)
        {
            // The box is shifted before testing, so the test checks where the bomb would be. When
            // the bomb is blocked, Stopped rebuilds the box from the snapped position, which
            // discards the shift.
            this.box.Min += new Vector3(this.deltaMove, 0);
            this.box.Max += new Vector3(deltaMove, 0);
            var collided = Manager.HardCollision(this, bomber);
            
            // Passing through the bomber is allowed, so a bomb kicked from beside its owner is not
            // stopped by that owner.
            if (collided == null || collided == bomber)
            {
                position += deltaMove;
            }
            else
            {
                // A slide into another bomb hands the kick on in the same direction. A slide into
                // fire detonates this bomb. Either way this bomb stops and snaps to its cell.
                if (collided is Bomb) ((Bomb)collided).Kicked(this.direction);
                else if (collided is Explosion) Destroy();     
                Stopped();
            }
            base.Move(gameTime);
        }
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            effects = SpriteEffects.None;
            if (sheetSize.X == 0)
                effects = SpriteEffects.None;
            spriteBatch.Draw(textureImage, position,
                        new Rectangle(currentFrame.X * frameSize.X,
                                      currentFrame.Y * frameSize.Y,
                        frameSize.X, frameSize.Y),
                        Color.White, 0, new Vector2(0, 0), 1, effects, depth);
            base.Draw(gameTime, spriteBatch);
        }
        /// <summary>
        /// The bomber null check makes this run once, even if the timer and an explosion both
        /// trigger it.
        /// </summary>
        public override void Destroy()
        {
            if (bomber != null)
            {
                if (soft) Manager.RemoveSoftSprite(this);
                else Manager.RemoveHardSprite(this);
                // Freeing the slot lets the bomber place another bomb. The explosion's reach is
                // taken from the bomber's current fireCurrent when it goes off.
                bomber.bombsPlaced--;
                new Explosion(position, direction.all, bomber.fireCurrent, Game1.gameMilliseconds);
                Game1.soundBank.PlayCue("Explosion");
                bomber = null;
            }
        }
        /// <summary>
        /// Vertical speed is scaled by tileRatio (29/32), so up and down move 3.625 px per update
        /// against 4 px sideways. This keeps the time to cross a cell about equal. Other direction
        /// values leave deltaMove unchanged but are still stored.
        /// </summary>
        public void Kicked(direction direction)
        {
            Game1.soundBank.PlayCue("Kick");
            switch (direction)
            {
                case direction.up:
                    deltaMove = new Vector2(0, -kickedSpeed * Game1.tileRatio);
                    break;
                case direction.down:
                    deltaMove = new Vector2(0, kickedSpeed * Game1.tileRatio);
                    break;
                case direction.left:
                    deltaMove = new Vector2(-kickedSpeed, 0);
                    break;
                case direction.right:
                    deltaMove = new Vector2(kickedSpeed, 0);
                    break;
            }
            this.direction = direction;
        }
        public void Stopped()
        {
            // Adding 8 px (8 * tileRatio vertically) rounds to the nearest cell; the cell index is
            // found and multiplied by tileWidth + 1 and tileHeight + 1, so a 1 px gap is assumed
            // between cells. Example: x = 70 gives (78 / 33) = 2, so 2 * 33 = 66.
            this.position = new Vector2((int)((position.X + 8) / (Game1.tileWidth + 1)) * (Game1.tileWidth + 1), (int)((position.Y + 8 * Game1.tileRatio) / (Game1.tileHeight + 1)) * (Game1.tileHeight + 1));
            box = new BoundingBox(new Vector3(position, 0),
                   new Vector3(position, 0) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0));
            deltaMove = new Vector2(0, 0);
        }
    }
}
