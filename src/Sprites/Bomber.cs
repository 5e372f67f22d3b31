/*
 * A Bomber is an animated, tile-sized sprite that human players and computer opponents both use,
 * with the same movement and bomb code. Each Update advances the sheet frame, asks its
 * BomberController to fill the keysNew/keysOld pair, then runs Move. Move walks with a tentative
 * hard-collision test, reads one soft collision for dropping or kicking bombs and for picking up
 * items, then checks the cheat keys. All input passes through the two KeyboardState fields, so the
 * controller type alone decides who is steering. The constructor registers the bomber with Manager
 * as a hard sprite, and Destroy unregisters it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Bomberman.Sprites
{
    /// <summary>
    /// Nous avons mit tous les sprites dans le namespace Sprite.
    /// </summary>
    class Bomber : Sprite
    {
        /// <summary>
        /// Animation sets by name; the constructor requires a "wait" entry and Walk switches to
        /// "walk", so both keys must exist or the dictionary lookup throws.
        /// </summary>
        public Dictionary<string, AniSets> animations;
        /// <summary>
        /// Compared in Walk so the texture is reloaded only when the animation actually changes.
        /// </summary>
        public string curAnimation;
        private Microsoft.Xna.Framework.Game game;

        /// <summary>
        /// Filled by the controller each Update; a key counts as pressed on the frame it is
        /// released, i.e. up in keysNew while down in keysOld.
        /// </summary>
        private KeyboardState keysOld = new KeyboardState(),
                              keysNew = new KeyboardState();

        public controllertype controlType;
        private BomberController controller;
        
        /// <summary>
        /// Speed runs from 1 to 3 in steps of 0.1 from pickups; it is pixels per update
        /// horizontally, and vertical steps are scaled by Game1.tileRatio.
        /// </summary>
        private float speedMax = 3;
        public float speedCurrent = 2.1f;
        private float speedMin = 1;
        /// <summary>
        /// bombsCurrent caps how many bombs may be out at once, within 1..9; bombsPlaced is
        /// compared against it before each drop.
        /// </summary>
        private int bombsMax = 9,
                    bombsCurrent = 2,
                    bombsMin = 1;
        public int bombsPlaced = 0;
        private int fireMax = 5;
        public int fireCurrent = 1;
        private int fireMin = 1;

        /// <summary>
        /// In milliseconds; see KickBomb for how kickLast is refreshed.
        /// </summary>
        private int kickDelay = 50;
        private double kickLast = 0;



        /// <summary>
        /// On peut avoir un Player, un Henemy un Genemy et un Virus.
        /// </summary>
        public Bomber(Microsoft.Xna.Framework.Game game, controllertype controlType, Dictionary<string, AniSets> animations, Vector2 position)
            : base(game.Content.Load<Texture2D>(animations["wait"].assetName),
                   position,
                   animations["wait"].frameSize,
                   new BoundingBox(new Vector3(position, 0), new Vector3(position, 0) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0)),
                   new Point(0, 0),
                   animations["wait"].sheetSize,
                   animations["wait"].delay)
        {
            // The base sprite was built from the "wait" set, with a one-tile bounding box at the
            // start position, so curAnimation must start as "wait" to match it.
            this.animations = animations;
            curAnimation = "wait";
            this.game = game;
            this.controlType = controlType;
            // Must come after controlType is set, because the BomberController constructor reads
            // it to choose its input routine.
            controller = new BomberController(this);
            // Registering as a hard sprite makes other sprites' hard-collision tests see this
            // bomber.
            Manager.AddHardSprite(this);
        }




        /// <summary>
        /// Frames advance at most once per millisecondsPerFrame; input is then fetched before Move
        /// so that Move reads this frame's keys, and base.Update runs last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // si enough time has passed
            if (timeOfLastFrame + millisecondsPerFrame < gameTime.TotalGameTime.TotalMilliseconds)
            {
                // move along to next sprite of sheet
                timeOfLastFrame = gameTime.TotalGameTime.TotalMilliseconds;
                // Skipping a zero-width sheet avoids a modulo by zero.
                if (sheetSize.X > 0)
                    currentFrame.X = (currentFrame.X + 1) % sheetSize.X;
            }

            controller.GetKeys(ref this.keysNew, ref this.keysOld);            
            this.Move(gameTime);
            base.Update(gameTime);
        }





        /// <summary>
        /// Sheets with one row only have front/back, so moving up draws the row flipped vertically;
        /// two-row sheets use row 1 for moving up and row 0 otherwise. Other sheets keep the
        /// direction row that Walk set.
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            effects = SpriteEffects.None;

            if (sheetSize.Y == 1)// juste face/dos
            {
                if (deltaMove.Y < 0)
                    effects = SpriteEffects.FlipVertically;
            }
            else if (sheetSize.Y == 2)// face/dos+droite/gauche
            {
                if (deltaMove.Y < 0)
                    currentFrame.Y = 1;// le fait marcher a l'envers + tournee a droite
                else
                    currentFrame.Y = 0;
            }
           
            // The source rectangle is the current frame cell, currentFrame times frameSize, drawn
            // unscaled at position with a zero origin and the sprite's depth.
            spriteBatch.Draw(textureImage, position, new Rectangle(currentFrame.X * frameSize.X, currentFrame.Y * frameSize.Y, frameSize.X, frameSize.Y), Color.White, 0, new Vector2(0, 0f), 1f, effects, depth);
            base.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Update et Move pourraient s fusionnner. (toutes entities/mobiles)
        /// </summary>
        public override void Move(GameTime gameTime)
        {
            object hardCollider = null;
            object softCollider = null;

            Walk(hardCollider);

            // One soft-collision lookup per frame, shared by the bomb and item handling that
            // follow.
            softCollider = Manager.SoftCollision(this);
            DropOrKickBomb(hardCollider, softCollider, gameTime);
            Powerups(softCollider);
            Cheats();

            base.Move(gameTime);
        }



        /// <summary>
        /// En plus de changer d'animation on veut changer toutes les donnees liees a cette animation. C'est a dire 
        /// currentFrame, sheetSize, frameSize, millisecondsPerFrame.
        /// </summary>
        private void switchAnimation(string ani)
        {
            // Only the column resets to 0 so the facing row survives the switch; a new sheet may
            // have fewer columns than the old frame index.
            curAnimation = ani;
            textureImage = game.Content.Load<Texture2D>(animations[ani].assetName);
            currentFrame = new Point(0, currentFrame.Y);
            millisecondsPerFrame = animations[ani].delay;
            sheetSize = animations[ani].sheetSize;
            frameSize = animations[ani].frameSize;
        }

        /// <summary>
        /// gap is the pixel tolerance for sliding around a corner that is only partly blocking the
        /// way.
        /// </summary>
        private void Walk(object hardCollider)
        {
            int gap = 12; 
            // Only one direction moves per frame, with priority Up, Down, Left, Right, and
            // deltaMove is reset so no earlier motion carries over.
            if (keysNew.IsKeyDown(Keys.Up) || keysNew.IsKeyDown(Keys.Left) || keysNew.IsKeyDown(Keys.Down) || keysNew.IsKeyDown(Keys.Right))
            {
                deltaMove = new Vector2(0, 0);
                if (keysNew.IsKeyDown(Keys.Up))
                {
                    // Vertical movement is scaled by tileRatio so that tiles that are not square
                    // take the same number of steps to cross.
                    deltaMove.Y -= speedCurrent * Game1.tileRatio;
                    currentFrame.Y = (int)direction.up;
                }
                else if (keysNew.IsKeyDown(Keys.Down))
                {
                    deltaMove.Y += speedCurrent * Game1.tileRatio;
                    currentFrame.Y = (int)direction.down;
                }
                else if (keysNew.IsKeyDown(Keys.Left))
                {
                    deltaMove.X -= speedCurrent;
                    currentFrame.Y = (int)direction.left;
                }
                else if (keysNew.IsKeyDown(Keys.Right))
                {
                    deltaMove.X += speedCurrent;
                    currentFrame.Y = (int)direction.right;
                }
                // The box moves first as a tentative step; position follows only when
                // HardCollision finds nothing in the way.
                box.Min += new Vector3(deltaMove, 0);
                box.Max += new Vector3(deltaMove, 0);

                // hard collision with block/other wanderer
                hardCollider = Manager.HardCollision(this);
                if (hardCollider == null)
                {
                    position += deltaMove;
                }
                else if (hardCollider is Explosion)
                {
                    this.Destroy();
                }
                else if (hardCollider is Bomb)
                {
                    // The box is restored so the bomber stays put while the bomb it pushed into is
                    // kicked.
                    box.Min -= new Vector3(deltaMove, 0);
                    box.Max -= new Vector3(deltaMove, 0);
                    KickBomb((Bomb)hardCollider);
                }
                else
                {
                    // Blocked by something solid: undo the step, then try a sidestep of speedMin
                    // when the overlap with the obstacle is small.
                    box.Min -= new Vector3(deltaMove, 0);
                    box.Max -= new Vector3(deltaMove, 0);
                    deltaMove = new Vector2(0, 0);
                    if (keysNew.IsKeyDown(Keys.Up) || keysNew.IsKeyDown(Keys.Down))
                    {
                        // Example: obstacle box.Min.X 66 and our box.Max.X 75; since 75 < 66 + 12,
                        // the bomber slides left by 1 toward the free lane.
                        if (box.Max.X < ((Sprite)hardCollider).box.Min.X + gap)
                        {
                            deltaMove.X = -speedMin;
                            currentFrame.Y = (int)direction.left;
                        }
                        else if (box.Min.X + gap > ((Sprite)hardCollider).box.Max.X)
                        {
                            deltaMove.X = speedMin;
                            currentFrame.Y = (int)direction.right;
                        }
                    }
                    else
                    {
                        // The same corner test on the vertical axis, with the tolerance scaled by
                        // tileRatio to match vertical movement.
                        if (box.Max.Y < ((Sprite)hardCollider).box.Min.Y + (gap * Game1.tileRatio))
                        {
                            deltaMove.Y = -speedMin * Game1.tileRatio;
                            currentFrame.Y = (int)direction.up;
                        }
                        else if (box.Min.Y > ((Sprite)hardCollider).box.Max.Y - (gap * Game1.tileRatio))
                        {
                            deltaMove.Y = speedMin * Game1.tileRatio;
                            currentFrame.Y = (int)direction.down;
                        }
                    }
                    // The sidestep is tested like the first step; when it also collides, the box
                    // is rolled back and the bomber does not move this frame.
                    box.Min += new Vector3(deltaMove, 0);
                    box.Max += new Vector3(deltaMove, 0);
                    hardCollider = Manager.HardCollision(this);
                    if (hardCollider == null)
                    {
                        position += deltaMove;
                    }
                    else if (hardCollider is Explosion)
                    {
                        this.Destroy();
                    }
                    else
                    {
                        box.Min -= new Vector3(deltaMove, 0);
                        box.Max -= new Vector3(deltaMove, 0);
                    }
                }
                // Switching only on change keeps the walk cycle from restarting at column 0 on
                // every frame.
                if (curAnimation != "walk")
                {
                    switchAnimation("walk");
                }
            }
            else
            {
                if (curAnimation != "wait")
                {
                    switchAnimation("wait");
                }
            }
        }

        /// <summary>
        /// Each stat moves by one step and stays inside its min/max limits. The panel is destroyed
        /// even when the stat is already at a limit, so an upBomb with bombsCurrent at 9 is still
        /// used up.
        /// </summary>
        private void Powerups(object softCollider)
        {
            if (softCollider != null && softCollider is Sprites.ItemPanel)
            {
                if (((ItemPanel)softCollider).type == items.upBomb && bombsCurrent < bombsMax)
                    bombsCurrent++;
                else if (((ItemPanel)softCollider).type == items.upFire && fireCurrent < fireMax)
                    fireCurrent++;
                else if (((ItemPanel)softCollider).type == items.upSpeed && speedCurrent < speedMax)
                    // Rounded to one decimal, or the float steps miss speedMax and pass it by one.
                    speedCurrent = (float)System.Math.Round(speedCurrent + 0.1f, 1);
                else if (((ItemPanel)softCollider).type == items.downBomb && bombsCurrent > bombsMin)
                    bombsCurrent--;
                else if (((ItemPanel)softCollider).type == items.downFire && fireCurrent > fireMin)
                    fireCurrent--;
                else if (((ItemPanel)softCollider).type == items.downSpeed && speedCurrent > speedMin)
                    speedCurrent = (float)System.Math.Round(speedCurrent - 0.1f, 1);
                ((ItemPanel)softCollider).Destroy();
            }
        }

        /// <summary>
        /// Fires once per press, on the frame Space is released.
        /// </summary>
        private void DropOrKickBomb(object hardCollider, object softCollider, GameTime gameTime)
        {
            Vector2 placedPosition;

            // on appuie sur espace
            if (keysNew.IsKeyUp(Keys.Space) && keysOld.IsKeyDown(Keys.Space))
            {
                // soit y'a pas de bombe donc on peut
                // en mettre une si on est pas trop rempli, 
                // apres avoir verifier que y'a plus de softcollider ex un item
                if (bombsPlaced < bombsCurrent && hardCollider == null && softCollider == null)
                {
                    // Counted before the bomb is created so that the limit applies from this frame
                    // on.
                    bombsPlaced++;
                    // Adding 8 pixels rounds to the nearest tile before the snap. The snap
                    // divides and multiplies by tileWidth + 1 and tileHeight + 1, the field's cell
                    // pitch, so tile 2 with width 32 gives x 66.
                    placedPosition = new Vector2((int)((position.X + 8) / (Game1.tileWidth + 1)) * (Game1.tileWidth + 1), (int)((position.Y + 8 * Game1.tileRatio) / (Game1.tileHeight + 1)) * (Game1.tileHeight + 1));
                    new Bomb(this, placedPosition, gameTime.TotalGameTime.TotalMilliseconds);
                }
                // soit yaune bombe on essai de la kick
                else if (softCollider is Sprites.Bomb)
                {
                    // Releasing Space while standing on a bomb kicks it in the facing direction
                    // instead of dropping another.
                    KickBomb((Bomb)softCollider);
                }
            }
        }
        /// <summary>
        /// currentFrame.Y holds the facing row that Walk set, read back as a direction. kickLast is
        /// refreshed on every attempt, kicked or not, so a kick needs more than kickDelay ms since
        /// the previous attempt.
        /// </summary>
        private void KickBomb(Bomb bomb)
        {
            if (kickLast + kickDelay < Game1.gameMilliseconds)
                bomb.Kicked((direction)currentFrame.Y);
            kickLast = Game1.gameMilliseconds;
        }
        private void StopBomb()
        {

        }

        /// <summary>
        /// Number keys 1-3 spawn bonus panels and 4-6 spawn malus panels at the bomber's position;
        /// the two chains are separate, so one of each can spawn in the same frame.
        /// </summary>
        private void Cheats()
        {
            if (keysNew.IsKeyUp(Keys.D1) && keysOld.IsKeyDown(Keys.D1))
                new ItemPanel(items.upBomb, position);
            else if (keysNew.IsKeyUp(Keys.D2) && keysOld.IsKeyDown(Keys.D2))
                new ItemPanel(items.upFire, position);
            else if (keysNew.IsKeyUp(Keys.D3) && keysOld.IsKeyDown(Keys.D3))
                new ItemPanel(items.upSpeed, position);
            if (keysNew.IsKeyUp(Keys.D4) && keysOld.IsKeyDown(Keys.D4))
                new ItemPanel(items.downBomb, position);
            else if (keysNew.IsKeyUp(Keys.D5) && keysOld.IsKeyDown(Keys.D5))
                new ItemPanel(items.downFire, position);
            else if (keysNew.IsKeyUp(Keys.D6) && keysOld.IsKeyDown(Keys.D6))
                new ItemPanel(items.downSpeed, position);
        }

        public override void Destroy()
        {
            // Unregistered first, so that later hard-collision tests stop hitting this bomber; the
            // "Dead" cue is played after base.Destroy.
            Manager.RemoveHardSprite(this);
            base.Destroy();
            Game1.soundBank.PlayCue("Dead");
        }



    }
}
