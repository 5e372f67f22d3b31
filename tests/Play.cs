using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Bomberman;
using Bomberman.Sprites;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BomberGame.Tests
{
    /// <summary>
    /// One Game1 for the whole run, made and driven on a thread of its own: MonoGame keeps its
    /// graphics and content work to the thread that first used it.
    /// </summary>
    static class Play
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        public static Game1 game;
        /// <summary>
        /// The test clock in milliseconds, handed to Manager.Update and Game1.gameMilliseconds.
        /// </summary>
        public static double now = 100000;

        static Play()
        {
            new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
        }

        public static void On(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        if (game == null)
                        {
                            game = new Game1();
                            game.RunOneFrame();
                        }
                        action();
                    }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// One Manager.Update after ms milliseconds, with the given keys down.
        /// </summary>
        public static void Frame(double ms, params Keys[] down)
        {
            now += ms;
            Game1.keysOld = Game1.keysNew;
            Game1.keysNew = new KeyboardState(down);
            Game1.gameMilliseconds = now;
            Game1.spriteManager.Update(new GameTime(TimeSpan.FromMilliseconds(now), TimeSpan.FromMilliseconds(ms)));
        }

        /// <summary>
        /// Holds the keys down for one frame and releases them in the next.
        /// </summary>
        public static void Press(params Keys[] keys)
        {
            Frame(17, keys);
            Frame(17);
        }
    
        /// <summary>
        /// Starts a game from the menu with the given key and a seeded field; returns the four
        /// bombers in load order: ShiroBon, KuroBon, AoBon, AkaBon.
        /// </summary>
        public static Bomber[] NewGame(Keys key, int seed = 1)
        {
            Game1.rand = new Random(seed);
            Game1.gameMode = mode.menu;
            Frame(17);
            Press(key);
            Frame(17);
            return Manager.spriteHard.Take(4).Cast<Bomber>().ToArray();
        }

        /// <summary>
        /// Leaves only the solid border and pillars of the field: no destroyable blocks, no panels.
        /// </summary>
        public static void Arena()
        {
            foreach (Block b in Manager.spriteHard.OfType<Block>().Where(b => b.destroyable).ToList())
                Manager.RemoveHardSprite(b);
            foreach (ItemPanel p in Manager.spriteSoft.OfType<ItemPanel>().ToList())
                Manager.RemoveSoftSprite(p);
        }

        public static Vector2 Cell(int x, int y)
        {
            return new Vector2(x * (Game1.tileWidth + 1), y * (Game1.tileHeight + 1));
        }

        /// <summary>
        /// Puts a sprite and its box on a cell of the grid.
        /// </summary>
        public static void Place(Sprite s, int x, int y)
        {
            s.position = Cell(x, y);
            s.box = new BoundingBox(new Vector3(s.position, 0), new Vector3(s.position, 0) + new Vector3(Game1.tileWidth, Game1.tileHeight, 0));
        }

        public static T At<T>(int x, int y) where T : Sprite
        {
            return Manager.spriteList.OfType<T>().FirstOrDefault(s => s.position == Cell(x, y));
        }
    }
}
