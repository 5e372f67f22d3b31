/*
 * Runs the game's screen flow and owns the shared sprite registries. Each Update first lets
 * ModeManager advance the mode stored in Game1.gameMode. That step may clear every list and build
 * a menu screen or a full match, and then every sprite in spriteList is updated. Draw renders the
 * same list in one depth-sorted batch. Sprites register themselves through the static Add/Remove
 * methods, and other sprites query spriteHard and spriteSoft through the collision methods.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Bomberman.Sprites;

namespace Bomberman
{
  public class Manager : DrawableGameComponent
  {
    #region Declarations
    /// <summary>
    /// Every sprite that is updated and drawn. The hard and soft lists are subsets used for
    /// collision lookups, and spriteHard also for the win checks in ModeManager; the Add/Remove
    /// helpers keep each entry in both its subset and this list.
    /// </summary>
    public static List<Sprite> spriteList = new List<Sprite>();
    public static List<Sprite> spriteHard = new List<Sprite>();
    public static List<Sprite> spriteSoft = new List<Sprite>();

    //SpriteBatch to draw onto screen
    SpriteBatch spriteBatch;
    #endregion
    public Manager(Game game) : base(game) { }

    public override void Initialize()
    {
      base.Initialize();
    }

    protected override void LoadContent()
    {
      spriteBatch = new SpriteBatch(Game.GraphicsDevice);

      //Initialize Game Objects and start game
      LoadMenu();

      // Set after LoadMenu, so the first Update lands in the menuin branch and waits for a key
      // instead of rebuilding the menu.
      Game1.gameMode = mode.menuin;
      base.LoadContent();
    }

    public override void Update(GameTime gameTime)
    {
      ModeManager();

      //Update all registered sprites
      for (int i = 0; i < spriteList.Count; i++)
      {
        spriteList[i].Update(gameTime);
      }
      base.Update(gameTime);
    }

    public override void Draw(GameTime gameTime)
    {
      // FrontToBack orders the batch by each sprite's depth value rather than by list order.
      spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

      //Draw All registerd sprites
      foreach (Sprite s in spriteList)
      {
        s.Draw(gameTime, spriteBatch);
      }

      spriteBatch.End();
      base.Draw(gameTime);
    }

    #region Spritemanagement
    /// <summary>
    /// Only drops the references; no sprite's Destroy runs, so whatever a Destroy override does is
    /// skipped.
    /// </summary>
    static void ClearAllSprites()
    {
      spriteHard.Clear();
      spriteSoft.Clear();
      spriteList.Clear();
    }

    void AddSprite(Sprite s)
    {
      spriteList.Add(s);
    }

    void RemoveSprite(Sprite s)
    {
      spriteList.Remove(s);
    }

    /// <summary>
    /// Hard sprites also go into spriteList, so they are updated and drawn as well as found by
    /// HardCollision.
    /// </summary>
    public static void AddHardSprite(Sprite s)
    {
      spriteHard.Add(s);
      spriteList.Add(s);
    }

    public static void RemoveHardSprite(Sprite s)
    {
      spriteHard.Remove(s);
      spriteList.Remove(s);
    }

    public static void AddSoftSprite(Sprite s)
    {
      spriteSoft.Add(s);
      spriteList.Add(s);
    }

    public static void RemoveSoftSprite(Sprite s)
    {
      spriteSoft.Remove(s);
      spriteList.Remove(s);
    }

    /// <summary>
    /// Scans in insertion order and returns the first other soft sprite whose box intersects the
    /// box of s, or null when none does; callers test the result with is. When several overlap, the
    /// earliest registered wins.
    /// </summary>
    public static object SoftCollision(Sprite s)
    {
      foreach (Sprite a in spriteSoft)
      {
        if ((a != s && a != null) && s.box.Intersects(a.box))
        {
          return a;
        }
      }
      return null;
    }

    /// <summary>
    /// Same scan, additionally skipping ignore, so a caller can exclude one more sprite.
    /// </summary>
    public static object SoftCollision(Sprite s, Sprite ignore)
    {
      foreach (Sprite a in spriteSoft)
      {
        if ((a != s && a != ignore) && s.box.Intersects(a.box))
        {
          return a;
        }
      }
      return null;
    }

    /// <summary>
    /// Hard counterpart of SoftCollision: the first intersecting entry of spriteHard other than s,
    /// or null.
    /// </summary>
    public static object HardCollision(Sprite s)
    {
      foreach (Sprite a in spriteHard)
      {
        if ((a != s && a != null) && s.box.Intersects(a.box))
        {
          return a;
        }
      }
      return null;
    }

    public static object HardCollision(Sprite s, Sprite ignore)
    {
      foreach (Sprite a in spriteHard)
      {
        if ((a != s && a != ignore) && s.box.Intersects(a.box))
        {
          return a;
        }
      }
      return null;
    }

    #endregion
    #region Load
    /// <summary>
    /// Picks the background from the current mode, so it must run while gameMode still names the
    /// screen to show: menu gives the title, each end mode its result screen. The Simple
    /// constructor registers the 800x600 image as a soft sprite, which is what puts it on screen.
    /// </summary>
    public void LoadMenu()
    {
      string sprite = "";
      if (Game1.gameMode == mode.menu) sprite = "Menu";
      else if (Game1.gameMode == mode.end1pwin) sprite = "MenuEndWin1p";
      else if (Game1.gameMode == mode.end1plose) sprite = "MenuEndLose1p";
      else if (Game1.gameMode == mode.end2pwin) sprite = "MenuEndWin2p";
      else if (Game1.gameMode == mode.end2plose) sprite = "MenuEndLose2p";
      new Simple(Game.Content.Load<Texture2D>(sprite), new Vector2(0,0), new Point(800,600));
    }

    /// <summary>
    /// Loads the textures that other sprites read from Game1 statics, such as Game1.explosion,
    /// before any of them are built, then places four bombers and the field. Shirobon is the user
    /// and is created first; Kurobon comes second, as a guardian with two players and a binome
    /// otherwise. ModeManager reads the first two entries of spriteHard as these two, so this call
    /// order matters if Bomber registers itself as a hard sprite.
    /// </summary>
    public void LoadGame(int players)
    {
      Game1.bombWait = Game.Content.Load<Texture2D>("BombWait");
      Game1.explosion = Game.Content.Load<Texture2D>("Explosion");
      Game1.itemPanels = Game.Content.Load<Texture2D>("ItemPanels");
      Game1.blocks = Game.Content.Load<Texture2D>("Blocks");

      LoadShiroBon(controllertype.user);
      if (players == 2) LoadKuroBon(controllertype.guardian);
      else LoadKuroBon(controllertype.binome);
      LoadAoBon(controllertype.binome);
      LoadAkaBon(controllertype.virus);

      LoadField();
    }

    void LoadShiroBon(controllertype controller)
    {
      Dictionary<string, AniSets> sets = new Dictionary<string, AniSets>();
      sets.Add("wait", new AniSets("ShirobonWait", new Point(64, 64), new Point(7, 4), 128));
      sets.Add("walk", new AniSets("ShirobonWalk", new Point(64, 64), new Point(15, 4), 64));
      // Spawn tile (1,1). Positions step by tileWidth+1 and tileHeight+1 per tile, matching
      // LoadField, so the other bombers sit on tiles (21,1), (1,17) and (21,17), the inner corners
      // of the 23x19 grid.
      new Bomber(Game, controller, sets, new Vector2(Game1.tileWidth + 1, Game1.tileHeight + 1));
    }
    void LoadAkaBon(controllertype controller)
    {
      Dictionary<string, AniSets> sets = new Dictionary<string, AniSets>();
      sets.Add("wait", new AniSets("AkabonWait", new Point(64, 64), new Point(7, 4), 128));
      sets.Add("walk", new AniSets("AkabonWalk", new Point(64, 64), new Point(15, 4), 64));
      new Bomber(Game, controller, sets, new Vector2((Game1.tileWidth + 1) * 21, (Game1.tileHeight + 1) * 17));
    }
    void LoadKuroBon(controllertype controller)
    {
      Dictionary<string, AniSets> sets = new Dictionary<string, AniSets>();
      sets.Add("wait", new AniSets("KurobonWait", new Point(64, 64), new Point(7, 4), 128));
      sets.Add("walk", new AniSets("KurobonWalk", new Point(64, 64), new Point(15, 4), 64));
      new Bomber(Game, controller, sets, new Vector2((Game1.tileWidth + 1) * 21, (Game1.tileHeight + 1)));
    }
    void LoadAoBon(controllertype controller)
    {
      Dictionary<string, AniSets> sets = new Dictionary<string, AniSets>();
      sets.Add("wait", new AniSets("AobonWait", new Point(64, 64), new Point(7, 4), 128));
      sets.Add("walk", new AniSets("AobonWalk", new Point(64, 64), new Point(15, 4), 64));
      new Bomber(Game, controller, sets, new Vector2(Game1.tileWidth + 1, (Game1.tileHeight + 1) * 17));
    }
    void LoadField()
    {
      // Random.Next(4) yields 0 to 3, so default covers style 3.
      Game1.blockStyle = Game1.rand.Next(4);
      switch (Game1.blockStyle)
      {
        case 0: Game1.fieldColor = Color.DarkGray; break;
        case 1: Game1.fieldColor = Color.MidnightBlue; break;
        case 2: Game1.fieldColor = Color.Gray; break;
        default: Game1.fieldColor = Color.Green; break;
      }
      #region Block Grid
      // Inclusive bounds: 23 columns by 19 rows.
      Point xBounds = new Point(0, 22);
      Point yBounds = new Point(0, 18);
      for (int y = yBounds.X; y <= yBounds.Y; y++)
      {
        for (int x = xBounds.X; x <= xBounds.Y; x++)
        {
          // Border cells and every cell with both coordinates even get a Block constructed with
          // false, forming the pillar grid.
          if (x == xBounds.X || x == xBounds.Y || y == yBounds.X || y == yBounds.Y || (x % 2 == 0 && y % 2 == 0))
          {
            new Block(false, new Vector2(x * (Game1.tileWidth + 1), y * (Game1.tileHeight + 1)));
          }
          else if (x > xBounds.X + 2 && x < xBounds.Y - 2 || y > yBounds.X + 2 && y < yBounds.Y - 2)
          {
            // Next(1, 3) returns 1 or 2, so each qualifying cell gets a Block constructed with
            // true half the time.
            if (Game1.rand.Next(1, 3) == 1)
            {
              new Block(true, new Vector2(x * (Game1.tileWidth + 1), y * (Game1.tileHeight + 1)));
            }
          }
        }
      }
      #endregion
    }

    #endregion
    /// <summary>
    /// State machine on Game1.gameMode, run once per Update before sprites move. Transient modes
    /// (menu, game1p, game2p and the end modes) rebuild the sprite lists and step into a waiting
    /// mode (menuin, game1in, game2in) that only polls.
    /// </summary>
    void ModeManager()
    {

      if (Game1.gameMode == mode.menu)
      {
        ClearAllSprites();
        LoadMenu();
        Game1.gameMode = mode.menuin;
      }
      else if (Game1.gameMode == mode.menuin)
      {
        // Fires on release: the key was down last frame and is up now, so one press starts one
        // game. The top-row and numpad digits both work.
        if (Game1.keysOld.IsKeyDown(Keys.D1) && Game1.keysNew.IsKeyUp(Keys.D1) || Game1.keysOld.IsKeyDown(Keys.NumPad1) && Game1.keysNew.IsKeyUp(Keys.NumPad1))
        {
          Game1.gameMode = mode.game1p;
          // On the next Update the game1p branch clears the lists and loads again before entering
          // game1in.
          LoadGame(1);

        }
        else if (Game1.keysOld.IsKeyDown(Keys.D2) && Game1.keysNew.IsKeyUp(Keys.D2) || Game1.keysOld.IsKeyDown(Keys.NumPad2) && Game1.keysNew.IsKeyUp(Keys.NumPad2))
        {
          Game1.gameMode = mode.game2p;
          LoadGame(2);
        }
      }
      else if (Game1.gameMode == mode.game1p)
      {
        ClearAllSprites();
        LoadGame(1);
        Game1.gameMode = mode.game1in;
      }
      else if (Game1.gameMode == mode.game2p)
      {
        ClearAllSprites();
        LoadGame(2);
        Game1.gameMode = mode.game2in;
      }
      else if (Game1.gameMode == mode.game1in)
      {
        // Entries 0 and 1 are taken as player one and the first rival; see LoadGame.
        Sprite bomber1 = spriteHard.ElementAt(0);
        Sprite bomber2 = spriteHard.ElementAt(1);
        // Lose when the first hard sprite is no longer a Bomber or its controlType is no longer
        // user. The win test runs after, so if the rival is also gone on the same frame the result
        // is end1pwin.
        if (bomber1 is Bomber && ((Bomber)bomber1).controlType != controllertype.user || !(bomber1 is Bomber)) Game1.gameMode = mode.end1plose;
        if (!(bomber2 is Bomber)) Game1.gameMode = mode.end1pwin;
      }
      else if (Game1.gameMode == mode.game2in)
      {
        Sprite bomber1 = spriteHard.ElementAt(0);
        Sprite bomber2 = spriteHard.ElementAt(1);
        // Lose unless the first hard sprite is a Bomber still controlled as user or guardian. Then
        // win whenever it is a Bomber and the second entry is not, which overrides a loss set on
        // the same frame.
        if (!(bomber1 is Bomber) || (((Bomber)bomber1).controlType != controllertype.user && ((Bomber)bomber1).controlType != controllertype.guardian)) Game1.gameMode = mode.end2plose;
        if (bomber1 is Bomber && ((Bomber)bomber1).controlType == controllertype.guardian && !(bomber2 is Bomber)) Game1.gameMode = mode.end2pwin;
        if (bomber1 is Bomber && !(bomber2 is Bomber)) Game1.gameMode = mode.end2pwin;
      }
      else if (Game1.gameMode == mode.end2pwin || Game1.gameMode == mode.end2plose || Game1.gameMode == mode.end1pwin || Game1.gameMode == mode.end1plose)
      {
        // LoadMenu runs before the mode is reset, so it still sees the end mode and shows the
        // matching result screen.
        ClearAllSprites();
        LoadMenu();
        Game1.gameMode = mode.menuin;
      }
    }
  }
}
