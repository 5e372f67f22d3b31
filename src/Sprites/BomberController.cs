/*
 * Produces the keyboard state that a Bomber reads each frame. Human players and computer bombers
 * therefore drive the same movement code. The constructor chooses one input routine by controller
 * type and stores it in GetKeys; Bomber.Update calls it with its own two KeyboardState fields.
 * Human routines copy or remap the real keyboard. Wandering routines synthesize a single arrow key
 * and choose a new direction on a timer, probing the bomber's collision box for free space around
 * it. Each probe restores the box before returning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bomberman.Sprites
{
    class BomberController
    {
        private Vector2 oldPosition;
        private Bomber bomber;
        /// <summary>
        /// Decision timer: -1 at start and 0 mean "decide now" and "schedule next" respectively;
        /// any other value is the game time in ms at which to choose again.
        /// </summary>
        private double moveNext;
        private int moveDelay;
        /// <summary>
        /// Persists between frames: the planned direction is re-emitted as a held arrow key until
        /// the next decision, and none emits no key.
        /// </summary>
        private direction directionPlanned = direction.none;
        /// <summary>
        /// Reused by the wandering routines and cleared on each call.
        /// </summary>
        private List<Keys> keysList = new List<Keys>();

        /// <summary>
        /// Parameters are passed by ref so the routine can overwrite the Bomber's own fields.
        /// </summary>
        public delegate void GetKeysDelegate(ref KeyboardState keysNew, ref KeyboardState keysOld);
        public GetKeysDelegate GetKeys;

        /// <summary>
        /// DOCUMENTATION DU CONTROLER
        /// GetKeys est un delegue qui invoque la methode associee au type de bomber passé en param du constructeur
        /// la classe Bomber appelle le detegue, et ca update les deux keystates passé en param
        /// </summary>
        public BomberController(Bomber bomber)
        {
            // Stored before the switch, which reads controlType from it; binome and scuzzy share
            // one routine.
            this.bomber = bomber;
            switch (bomber.controlType)
            {
                case controllertype.user:
                    this.GetKeys = userGetKeys;
                    break;
                case controllertype.binome:
                    this.GetKeys = binomeGetKeys;
                    break;
                case controllertype.scuzzy:
                    this.GetKeys = binomeGetKeys;
                    break;
                case controllertype.guardian:
                    this.GetKeys = guardianGetKeys;
                    break;
                case controllertype.virus:
                    this.GetKeys = virusGetKeys;
                    break;

            }
            // Example: the first call sees -1 <= time and decides at once, then sets 0; the next
            // call schedules time + 25, so direction is re-chosen about every 25 ms plus one
            // frame.
            moveNext = -1;
            moveDelay = 25;
        }


        /// <summary>
        /// In game1in the real keyboard is used unchanged (arrows and Space). In any other mode
        /// WASD is mapped to arrows and Tab to Space, and the previous synthetic state becomes
        /// keysOld so release detection still works.
        /// </summary>
        private void userGetKeys(ref KeyboardState keysNew, ref KeyboardState keysOld)
        {
            if (Game1.gameMode == mode.game1in)
            {
                keysNew = Game1.keysNew;
                keysOld = Game1.keysOld;
            }
            else
            {
                keysOld = keysNew;
                List<Keys> keysList = new List<Keys>();
                // Only one direction is reported, with priority W, S, A, D, matching the
                // single-direction handling in Walk.
                if (Game1.keysNew.IsKeyDown(Keys.W))
                    keysList.Add(Keys.Up);
                else if (Game1.keysNew.IsKeyDown(Keys.S))
                    keysList.Add(Keys.Down);
                else if (Game1.keysNew.IsKeyDown(Keys.A))
                    keysList.Add(Keys.Left);
                else if (Game1.keysNew.IsKeyDown(Keys.D))
                    keysList.Add(Keys.Right);
                if (Game1.keysNew.IsKeyDown(Keys.Tab))
                    keysList.Add(Keys.Space);
                keysNew = new KeyboardState(keysList.ToArray());
            }
        }

        /// <summary>
        /// Arrow keys pass through, one at a time, and NumPad0 stands in for Space, so this
        /// bomber's drop key differs from the one-player Space.
        /// </summary>
        private void guardianGetKeys(ref KeyboardState keysNew, ref KeyboardState keysOld)
        {
            keysOld = keysNew;
            List<Keys> keysList = new List<Keys>();
            if (Game1.keysNew.IsKeyDown(Keys.Up))
                keysList.Add(Keys.Up);
            else if (Game1.keysNew.IsKeyDown(Keys.Down))
                keysList.Add(Keys.Down);
            else if (Game1.keysNew.IsKeyDown(Keys.Left))
                keysList.Add(Keys.Left);
            else if (Game1.keysNew.IsKeyDown(Keys.Right))
                keysList.Add(Keys.Right);
            if (Game1.keysNew.IsKeyDown(Keys.NumPad0))
                keysList.Add(Keys.Space);
            keysNew = new KeyboardState(keysList.ToArray());
        }

        private void binomeGetKeys(ref KeyboardState keysNew, ref KeyboardState keysOld)
        {
            keysOld = keysNew;
            keysList.Clear();
            // Decisions alternate between scheduling and choosing, as traced at the constructor;
            // between them directionPlanned keeps being sent.
            if (moveNext == 0)
            {
                moveNext = Game1.gameMilliseconds + moveDelay;
            }
            else if (moveNext <= Game1.gameMilliseconds)
            {
                directionPlanned = binomeTestSurroundings();
                moveNext = 0;
            }
            switch (directionPlanned)
            {
                case direction.up:
                    keysList.Add(Keys.Up);
                    break;
                case direction.down:
                    keysList.Add(Keys.Down);
                    break;
                case direction.left:
                    keysList.Add(Keys.Left);
                    break;
                case direction.right:
                    keysList.Add(Keys.Right);
                    break;
            }
            keysNew = new KeyboardState(keysList.ToArray());
            oldPosition = this.bomber.position;
        }

        /// <summary>
        /// Probes each direction by stretching one edge of the box by one step (speedCurrent, with
        /// vertical scaled by tileRatio), testing, and undoing it before the next probe. Free
        /// directions are collected, the reverse of the current one is dropped to avoid
        /// back-and-forth, and one is picked at random.
        /// </summary>
        private direction binomeTestSurroundings()
        {
            List<direction> directionNext = new List<direction>();
            float dist = bomber.speedCurrent;

            bomber.box.Min.Y -= dist * Game1.tileRatio;
            object collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.up);

            bomber.box.Min.Y += dist * Game1.tileRatio;
            bomber.box.Max.Y += dist * Game1.tileRatio;
            collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.down);

            bomber.box.Max.Y -= dist * Game1.tileRatio;
            bomber.box.Min.X -= dist;
            collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.left);

            bomber.box.Min.X += dist;
            bomber.box.Max.X += dist;
            collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.right);

            // This undo leaves the box as it was before the probes; each edge shift above is
            // paired with a matching reversal.
            bomber.box.Max.X -= dist;
            removeCurrentDirection(ref directionNext);
            if (directionNext.Count == 0)
                return (direction)Game1.rand.Next(4);
            else
                return directionNext[Game1.rand.Next(0, directionNext.Count)];
        }

        /// <summary>
        /// Same timing and key synthesis as binomeGetKeys; only the probe differs.
        /// </summary>
        private void virusGetKeys(ref KeyboardState keysNew, ref KeyboardState keysOld)
        {
            keysOld = keysNew;
            keysList.Clear();
            if (moveNext == 0)
            {
                moveNext = Game1.gameMilliseconds + moveDelay;
            }
            else if (moveNext <= Game1.gameMilliseconds)
            {
                directionPlanned = virusTestSurroundings();
                moveNext = 0;
            }
            switch (directionPlanned)
            {
                case direction.up:
                    keysList.Add(Keys.Up);
                    break;
                case direction.down:
                    keysList.Add(Keys.Down);
                    break;
                case direction.left:
                    keysList.Add(Keys.Left);
                    break;
                case direction.right:
                    keysList.Add(Keys.Right);
                    break;
            }
            keysNew = new KeyboardState(keysList.ToArray());
            oldPosition = this.bomber.position;
        }

        /// <summary>
        /// Like binomeTestSurroundings, but a probe that touches a destroyable Block destroys it.
        /// That direction is not counted as free for this decision, since collided was non-null,
        /// and may become free at the next one.
        /// </summary>
        private direction virusTestSurroundings()
        {
            List<direction> directionNext = new List<direction>();

            float dist = bomber.speedCurrent;

            bomber.box.Min.Y -= dist * Game1.tileRatio;
            object collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.up);
            if (collided is Block && ((Block)collided).destroyable)
                ((Block)collided).Destroy();

            bomber.box.Min.Y += dist * Game1.tileRatio;
            bomber.box.Max.Y += dist * Game1.tileRatio;
            collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.down);
            if (collided is Block && ((Block)collided).destroyable)
                ((Block)collided).Destroy();

            bomber.box.Max.Y -= dist * Game1.tileRatio;
            bomber.box.Min.X -= dist;
            collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.left);
            if (collided is Block && ((Block)collided).destroyable)
                ((Block)collided).Destroy();

            bomber.box.Min.X += dist;
            bomber.box.Max.X += dist;
            collided = Manager.HardCollision(bomber);
            if (collided == null)
                directionNext.Add(direction.right);
            if (collided is Block && ((Block)collided).destroyable)
                ((Block)collided).Destroy();

            bomber.box.Max.X -= dist;
            removeCurrentDirection(ref directionNext);
            if (directionNext.Count == 0)
                return (direction)Game1.rand.Next(4);
            else
                return directionNext[Game1.rand.Next(0, directionNext.Count)];
        }

        /// <summary>
        /// Removes the opposite of the current direction. Example: planned left with free {up,
        /// right} leaves {up}; if the reverse was the only free way, the list empties and the
        /// caller picks at random among all four.
        /// </summary>
        private void removeCurrentDirection(ref List<direction> directionNext)
        {
            switch (directionPlanned)
            {
                case direction.up:
                    directionNext.Remove(direction.down);
                    break;
                case direction.down:
                    directionNext.Remove(direction.up);
                    break;
                case direction.left:
                    directionNext.Remove(direction.right);
                    break;
                case direction.right:
                    directionNext.Remove(direction.left);
                    break;
            }
        }
    }
}
