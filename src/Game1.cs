#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace Bomberman
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Sheet row used by every Block; it must be less than the number of rows in the blocks
        /// texture.
        /// </summary>
        public static int blockStyle = 3;
        public static MouseState mouseNew;
        public static MouseState mouseOld;
        public static KeyboardState keysNew;
        public static KeyboardState keysOld;
        public static Color fieldColor = Color.Green;
        public static Manager spriteManager;
        public static GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Song bgSong;
        public static Random rand;
        AudioEngine audioEngine;
        WaveBank waveBank;
        public static SoundBank soundBank;
        Cue trackCue;
        /// <summary>
        /// Tiles are 32 by 29 pixels, so tileRatio is 29/32 = 0.90625 and scales vertical speeds to
        /// match horizontal ones.
        /// </summary>
        public static int tileWidth = 32;
        public static int tileHeight = 29;
        public static float tileRatio = (float)Game1.tileHeight / Game1.tileWidth;
        public static Texture2D bombWait;
        public static Texture2D explosion;
        public static Texture2D itemPanels;
        public static Texture2D blocks;
        /// <summary>
        /// Copy of total game time, set each Update, for code that has no GameTime, such as
        /// Bomb.Destroy.
        /// </summary>
        public static double gameMilliseconds = 0;
        public static mode gameMode = mode.menu;
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The Manager is added as a component, so base.Update and base.Draw run it after this
            // class's own work.
            spriteManager = new Manager(this);
            // One shared Random, because separate instances created close together can produce the
            // same sequence.
            rand = new Random();
            Components.Add(spriteManager);

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            //Loading Background Music
            bgSong = Content.Load<Song>("Sub Boss Music-64");
            // IsRepeating is set after Play starts, which still makes the song loop.
            MediaPlayer.Play(bgSong);
            MediaPlayer.IsRepeating = true;

            //Loading Sound Effects
            audioEngine = new AudioEngine(@"Content\soundEffects.xgs");
            // The wave and sound banks must be built from the same engine; soundBank is static so
            // sprites can play cues.
            waveBank = new WaveBank(audioEngine, @"Content\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Sound Bank.xsb");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            GamePadState currentState = GamePad.GetState(PlayerIndex.One);
            if (currentState.Buttons.Back == ButtonState.Pressed)
                this.Exit();
            // Last frame's state moves to the Old field before polling, so comparing New with Old
            // detects single presses.
            mouseOld = mouseNew;
            mouseNew = Mouse.GetState();
            keysOld = keysNew;
            keysNew = Keyboard.GetState();
            gameMilliseconds = gameTime.TotalGameTime.TotalMilliseconds;
            // Toggling on release of P fires once per press, however long the key is held.
            if (keysNew.IsKeyUp(Keys.P) && keysOld.IsKeyDown(Keys.P))
            {
                if (MediaPlayer.State == MediaState.Playing) MediaPlayer.Pause();
                else MediaPlayer.Resume();
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Clears the field and draws the game components.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {

            GraphicsDevice.Clear(fieldColor);

            // The empty Begin/End pair draws nothing; the sprites come from components drawn in
            // base.Draw.
            spriteBatch.Begin();
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
