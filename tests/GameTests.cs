/*
 * These tests check the game's behaviour on one shared Game1 through the static helpers in Play.
 * Each test body runs through On on the game's own thread and starts a round with NewGame, usually
 * clearing the field with Arena. It then steps Manager by hand with Frame and Press, so keys and
 * the clock are set by the test rather than read from the device. Game1 and Manager keep their
 * state in static fields, so every test sets its own mode and field instead of relying on test
 * order, and parallel runs are turned off. Assertions read sprites back from Manager's lists and
 * find them by grid cell with At.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Bomberman;
using Bomberman.Sprites;
using Xunit;
using static BomberGame.Tests.Play;

namespace BomberGame.Tests
{
    /// <summary>
    /// The game's jobs, played through Game1 and Manager on one shared game.
    /// </summary>
    public class GameTests
    {
        [Fact]
        public void StartShowsTheMenuWithMusicAndSound()
        {
            On(() =>
            {
                // Setting the mode to menu makes the next real frame build the title screen. The
                // assertions then find the mode moved on to menuin, so the screen is loaded only
                // once.
                Game1.gameMode = mode.menu;
                game.RunOneFrame();
                // The menu stage leaves exactly one sprite, the title image, in Manager's list.
                Assert.Equal(mode.menuin, Game1.gameMode);
                Assert.Equal("Menu", Assert.Single(Manager.spriteList).textureImage.Name);
                Assert.Equal(800, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(600, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.True(MediaPlayer.IsRepeating);
                // Playing a cue from the sound bank shows that the audio content loaded along with
                // the music.
                var cue = Game1.soundBank.GetCue("Drop");
                cue.Play();
                Assert.True(cue.IsPlaying);
            });
        }

        [Fact]
        public void PPausesAndResumesTheSong()
        {
            On(() =>
            {
                // Game1.Update moves keysNew to keysOld before it reads the keyboard, so P is seen
                // as released in that frame.
                Game1.keysNew = new KeyboardState(Keys.P);
                game.RunOneFrame();
                Assert.Equal(MediaState.Paused, MediaPlayer.State);
                // P has to be set again: the previous frame left the real, empty keyboard in
                // keysNew, so without this no second release would be seen and the song would stay
                // paused.
                Game1.keysNew = new KeyboardState(Keys.P);
                game.RunOneFrame();
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
            });
        }

        /// <summary>
        /// Each row gives a start key, the mode it must produce and the controller of the second
        /// bomber. Both a top-row digit and a numpad digit are accepted from the menu.
        /// </summary>
        [Theory]
        [InlineData(Keys.D1, mode.game1in, controllertype.binome)]
        [InlineData(Keys.NumPad2, mode.game2in, controllertype.guardian)]
        public void MenuKeyStartsAGameOnANewField(Keys key, mode expected, controllertype second)
        {
            On(() =>
            {
                Bomber[] bombers = NewGame(key);
                Assert.Equal(expected, Game1.gameMode);
                // Only the second bomber's controller depends on the mode; the first is always the
                // user and the last two are computer types.
                Assert.Equal(new[] { controllertype.user, second, controllertype.binome, controllertype.virus }, bombers.Select(b => b.controlType));
                Assert.Equal(new[] { "ShirobonWait", "KurobonWait", "AobonWait", "AkabonWait" }, bombers.Select(b => b.animations["wait"].assetName));
                Vector2[] corners = { Cell(1, 1), Cell(21, 1), Cell(1, 17), Cell(21, 17) };
                // The 5 px tolerance covers the frames NewGame runs after the start, in which
                // computer bombers may already have moved off their corner.
                for (int i = 0; i < 4; i++) Assert.True(Vector2.Distance(corners[i], bombers[i].position) < 5);
                // blockStyle indexes this four-colour table, so the field colour and the block
                // sprites must agree on the same style.
                Assert.Equal(new[] { Color.DarkGray, Color.MidnightBlue, Color.Gray, Color.Green }[Game1.blockStyle], Game1.fieldColor);

                Block[] blocks = Manager.spriteHard.OfType<Block>().ToArray();
                for (int y = 0; y <= 18; y++)
                    for (int x = 0; x <= 22; x++)
                    {
                        // Solid cells are the border plus every cell with both coordinates even.
                        // On the 23 by 19 field that is 80 border cells and 10 times 8 pillars, so
                        // 437 - 160 = 277 cells are open, and 265 remain once the 12 corner cells
                        // are removed.
                        bool solid = x == 0 || x == 22 || y == 0 || y == 18 || (x % 2 == 0 && y % 2 == 0);
                        Assert.Equal(solid, blocks.Any(b => !b.destroyable && b.position == Cell(x, y)));
                    }
                // The three open cells of each corner stay free: no destroyable block within a cell of
                // a bomber's start.
                Assert.DoesNotContain(blocks, b => b.destroyable && corners.Any(c => System.Math.Abs(b.position.X - c.X) < 40 && System.Math.Abs(b.position.Y - c.Y) < 40));
                // About half of the 265 open cells outside the corners.
                Assert.InRange(blocks.Count(b => b.destroyable), 100, 165);
                // The block style selects the row of the block sheet, for solid and destroyable
                // blocks alike.
                Assert.All(blocks, b => Assert.Equal(Game1.blockStyle, b.currentFrame.Y));
            });
        }

        [Fact]
        public void ArrowsWalkFaceAndSlideAroundCorners()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                // Five 17 ms frames with Down held move the bomber about 9.5 px. The walk
                // animation and the down-facing row are set while the key is held.
                for (int i = 0; i < 5; i++) Frame(17, Keys.Down);
                Assert.InRange(player.position.Y - Cell(1, 1).Y, 9.4f, 9.6f);
                Assert.Equal((int)direction.down, player.currentFrame.Y);
                Assert.Equal("walk", player.curAnimation);
                // One frame with no key returns the bomber to its wait animation.
                Frame(17);
                Assert.Equal("wait", player.curAnimation);

                // The border above blocks the way up.
                Place(player, 1, 1);
                // Moving into the border leaves the position exactly on the cell, with no partial
                // step.
                Frame(17, Keys.Up);
                Assert.Equal(Cell(1, 1), player.position);

                // 8 px right of the cell, the pillar at 2,2 is met within the gap: slide left.
                player.position.X += 8;
                player.box.Min.X += 8;
                player.box.Max.X += 8;
                Frame(17, Keys.Down);
                // From 8 px right of the cell, one frame of Down moves the bomber 1 px left to 7
                // px and leaves Y unchanged. It faces left while sliding toward the gap.
                Assert.Equal(new Vector2(Cell(1, 1).X + 7, Cell(1, 1).Y), player.position);
                Assert.Equal((int)direction.left, player.currentFrame.Y);
            });
        }

        [Fact]
        public void TwoPlayersWalkAndDropWithTheirOwnKeys()
        {
            On(() =>
            {
                Bomber[] bombers = NewGame(Keys.D2);
                Arena();
                Vector2 first = bombers[0].position, second = bombers[1].position;
                // Both bombers move in the same frame, the first with D to the right and the
                // second with Left, so each reads its own keys.
                Frame(17, Keys.D, Keys.Left);
                Assert.True(bombers[0].position.X > first.X);
                Assert.True(bombers[1].position.X < second.X);
                Place(bombers[0], 3, 1);
                Place(bombers[1], 19, 1);
                // Tab is the first player's drop key and NumPad0 the second's. The two Presses run
                // one after the other, so neither needs the other's key to be released.
                Press(Keys.Tab);
                Press(Keys.NumPad0);
                Assert.NotNull(At<Bomb>(3, 1));
                Assert.NotNull(At<Bomb>(19, 1));
                // Space is no key of the two-player game.
                Place(bombers[0], 5, 1);
                Press(Keys.Space);
                Assert.Null(At<Bomb>(5, 1));
            });
        }

        [Fact]
        public void SpaceDropsBombsUpToTheLimitAndNotOnAPanel()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                // The bomber has moved a little off cell 1,1 before the drop, yet At finds the
                // bomb exactly on 1,1.
                Frame(17, Keys.Right);
                Press(Keys.Space);
                Bomb bomb = At<Bomb>(1, 1);
                // A fresh bomb sits in the soft list, so its owner can stand on it and walk off.
                Assert.Contains(bomb, Manager.spriteSoft);
                Assert.Equal(1, player.bombsPlaced);
                // The bomb turns hard once its owner has walked off it.
                for (int i = 0; i < 20; i++) Frame(17, Keys.Right);
                // The move to the hard list takes the bomb out of the soft list, so it is never in
                // both.
                Assert.Contains(bomb, Manager.spriteHard);
                Assert.DoesNotContain(bomb, Manager.spriteSoft);

                // With the bomb at 1,1 still live, only one more drop is allowed. The one at 3,1
                // brings bombsPlaced to 2 and the drop at 5,1 is refused, so the starting limit is
                // two.
                Place(player, 3, 1);
                Press(Keys.Space);
                Place(player, 5, 1);
                Press(Keys.Space);
                Assert.NotNull(At<Bomb>(3, 1));
                Assert.Null(At<Bomb>(5, 1));
                Assert.Equal(2, player.bombsPlaced);

                // A panel under the bomber when Space is released takes the place of a drop.
                player = NewGame(Keys.D1)[0];
                Arena();
                Frame(17, Keys.Space);
                // The panel is made while Space is still held, so it is under the bomber on the
                // frame that releases the key.
                new ItemPanel(items.upFire, player.position);
                Frame(17);
                Assert.Empty(Manager.spriteList.OfType<Bomb>());

                // A few pixels past a far cell, on either axis, the bomb still goes on that cell.
                Place(player, 20, 15);
                // Only the position is nudged, not the box. The bomb's cell is judged from the
                // position: 4 px right of 20,15 and 7 px below 21,15 both stay on those cells.
                player.position += new Vector2(4, 0);
                Press(Keys.Space);
                Place(player, 21, 15);
                player.position += new Vector2(0, 7);
                Press(Keys.Space);
                Assert.NotNull(At<Bomb>(20, 15));
                Assert.NotNull(At<Bomb>(21, 15));
            });
        }

        [Fact]
        public void BlastBreaksKillsClearsPanelsAndStopsAtBlocks()
        {
            On(() =>
            {
                Bomber[] bombers = NewGame(Keys.D1);
                Bomber player = bombers[0], victim = bombers[2];
                Arena();
                // Fire 2 reaches two cells in each direction from the bomb at 3,1.
                player.fireCurrent = 2;
                new Block(true, Cell(4, 1));
                new Block(true, Cell(5, 1));
                new ItemPanel(items.upBomb, Cell(2, 1));
                Place(player, 3, 1);
                Press(Keys.Space);
                Place(player, 9, 9);
                Place(victim, 3, 2);
                // 2600 ms is enough for the bomb's fuse to run out. The player is moved to 9,9,
                // out of reach, while the victim stands in the flame at 3,2.
                Frame(2600);

                Vector2[] blast = Manager.spriteHard.OfType<Explosion>().Select(e => e.position).ToArray();
                // Left, the flame passes through the panel at 2,1 and reaches 1,1. Right, it
                // breaks the block at 4,1 without a tile there and stops before 5,1. Up, 3,0 is
                // border, so no tile. Down, it reaches 3,2 and 3,3.
                Assert.Equal(new[] { Cell(1, 1), Cell(2, 1), Cell(3, 1), Cell(3, 2), Cell(3, 3) }.OrderBy(v => v.X).ThenBy(v => v.Y), blast.OrderBy(v => v.X).ThenBy(v => v.Y));
                Assert.Null(At<Block>(4, 1));
                Assert.NotNull(At<Block>(5, 1));
                // Solid blocks are not broken; the border cell above the bomb survives.
                Assert.NotNull(At<Block>(3, 0));
                Assert.Null(At<ItemPanel>(2, 1));
                Assert.DoesNotContain(victim, Manager.spriteList);
                // The blast returns the bomb to its owner's count.
                Assert.Equal(0, player.bombsPlaced);

                // A sprite that removes itself shifts the list under Manager's loop, so the tile after
                // it waits for a later frame.
                Frame(600);
                for (int i = 0; i < 3; i++) Frame(17);
                Assert.Empty(Manager.spriteList.OfType<Explosion>());
            });
        }

        [Fact]
        public void BlastSetsOffAnotherBomb()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                Place(player, 3, 1);
                Press(Keys.Space);
                // The first bomb is about 1000 ms older than the second, so the second's own fuse
                // has not run out when the first explodes.
                Frame(1000);
                Place(player, 4, 1);
                Press(Keys.Space);
                Place(player, 9, 9);
                Frame(17);
                // After this frame the first bomb is past 2600 ms, while the second is only about
                // 1600 ms old.
                Frame(1600);
                Assert.Empty(Manager.spriteList.OfType<Bomb>());
                // A tile at 5,1 can only come from the second bomb, since fire 1 from 3,1 reaches
                // 4,1 at most. So the first blast set the second bomb off early.
                Assert.NotNull(At<Explosion>(5, 1));
                Assert.Equal(0, player.bombsPlaced);
            });
        }

        [Fact]
        public void KickedBombSlidesPassesTheKickOnAndSnapsToTheGrid()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                // A solid block at 9,1 marks where the chain of slides must end.
                new Block(false, Cell(9, 1));
                Place(player, 3, 1);
                Press(Keys.Space);
                Place(player, 6, 1);
                Press(Keys.Space);
                Bomb first = At<Bomb>(3, 1), second = At<Bomb>(6, 1);
                Place(player, 1, 1);
                for (int i = 0; i < 40 && first.deltaMove == Vector2.Zero; i++) Frame(17, Keys.Right);
                // Walking into the bomb gives it a slide of 4 px per frame to the right.
                Assert.Equal(new Vector2(4, 0), first.deltaMove);
                for (int i = 0; i < 40; i++) Frame(17);
                // The first bomb stops on 5,1, the cell before the second bomb at 6,1.
                Assert.Equal(Cell(5, 1), first.position);
                // The kick passes on to the second bomb, which slides to 8,1 and stops before the
                // solid block at 9,1 with no motion left.
                Assert.Equal(Cell(8, 1), second.position);
                Assert.Equal(Vector2.Zero, second.deltaMove);

                // A bomb stopped by a bomber standing off the grid snaps to the free cell before it.
                Bomber[] bombers = NewGame(Keys.D2);
                Arena();
                Place(bombers[0], 17, 1);
                Press(Keys.Tab);
                Place(bombers[1], 20, 1);
                // Only the box is moved 10 px past cell 20, so the bomb meets the bomber's box
                // between cells.
                bombers[1].box.Min.X += 10;
                bombers[1].box.Max.X += 10;
                Place(bombers[0], 15, 1);
                for (int i = 0; i < 40; i++) Frame(17, Keys.D);
                // The bomb dropped at 17,1 slides right and snaps back to 19,1, the last free
                // whole cell before the shifted box.
                Assert.NotNull(At<Bomb>(19, 1));
            });
        }

        [Fact]
        public void SpaceKicksTheBombUnderfootAndABlastSetsItOff()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                Place(player, 3, 1);
                Frame(17, Keys.Right);
                Press(Keys.Space);
                Bomb bomb = At<Bomb>(3, 1);
                // A lone flame tile at 7,1 lies in the path the bomb will slide along.
                new Explosion(Cell(7, 1), direction.none, 0, now);
                Press(Keys.Space);
                // Pressing Space while standing on one's own bomb kicks it in the facing
                // direction, right after the earlier Right frame.
                Assert.Equal(new Vector2(4, 0), bomb.deltaMove);
                for (int i = 0; i < 30; i++) Frame(17);
                // Meeting the flame sets the bomb off. It leaves Manager's list, the owner's count
                // drops to zero and its own blast adds more tiles.
                Assert.DoesNotContain(bomb, Manager.spriteList);
                Assert.Equal(0, player.bombsPlaced);
                Assert.True(Manager.spriteHard.OfType<Explosion>().Count() > 1);
            });
        }

        [Fact]
        public void PanelsChangeStatsWithinTheirLimits()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                // The panel is picked up just by walking over it, and it leaves the soft list once
                // taken.
                new ItemPanel(items.upFire, Cell(2, 1));
                for (int i = 0; i < 10; i++) Frame(17, Keys.Right);
                Assert.Equal(2, player.fireCurrent);
                Assert.Empty(Manager.spriteSoft.OfType<ItemPanel>());

                // Take makes a panel under the bomber and runs one frame per panel, so each panel
                // is picked up before the next is made.
                void Take(items kind, int times)
                {
                    for (int i = 0; i < times; i++)
                    {
                        new ItemPanel(kind, player.position);
                        Frame(17);
                    }
                    Assert.Empty(Manager.spriteSoft.OfType<ItemPanel>());
                }
                // Five more fire panels from 2 would give 7, but fire stops at 5.
                Take(items.upFire, 5);
                Assert.Equal(5, player.fireCurrent);
                // Six fire-down panels from 5 stop at 1, not 0 or below.
                Take(items.downFire, 6);
                Assert.Equal(1, player.fireCurrent);
                // Twelve speed panels end at 3, the upper limit shown here.
                Take(items.upSpeed, 12);
                Assert.InRange(player.speedCurrent, 2.95f, 3.05f);
                // Twenty-five speed-down panels end at 1, so speed never reaches zero.
                Take(items.downSpeed, 25);
                Assert.InRange(player.speedCurrent, 0.95f, 1.05f);
                // From two bombs down to one, then up to three.
                Take(items.downBomb, 3);
                Place(player, 3, 1);
                Press(Keys.Space);
                Place(player, 5, 1);
                Press(Keys.Space);
                // After the three bomb-down panels only one bomb may be live, so the drop at 5,1
                // is refused.
                Assert.Equal(1, player.bombsPlaced);
                Take(items.upBomb, 2);
                Press(Keys.Space);
                Place(player, 7, 1);
                Press(Keys.Space);
                // Two bomb-up panels raise the limit from 1 to 3: the drops at 5,1 and 7,1 join
                // the bomb at 3,1.
                Assert.Equal(3, player.bombsPlaced);
            });
        }

        [Fact]
        public void NumberKeysPutPanelsUnderThePlayerInAOnePlayerGame()
        {
            On(() =>
            {
                Bomber player = NewGame(Keys.D1)[0];
                Arena();
                // In a one-player game, number keys put a panel under the player without picking
                // it up; the following frame does that.
                Press(Keys.D2);
                Assert.Equal(items.upFire, Assert.Single(Manager.spriteSoft.OfType<ItemPanel>()).type);
                Frame(17);
                Assert.Equal(2, player.fireCurrent);
                // The panel from D5 lowers fire back by one.
                Press(Keys.D5);
                Frame(17);
                Assert.Equal(1, player.fireCurrent);

                NewGame(Keys.D2);
                Arena();
                Press(Keys.D2);
                // The same key adds no panel in a two-player game.
                Assert.Empty(Manager.spriteSoft.OfType<ItemPanel>());
            });
        }

        [Fact]
        public void ComputerBombersWanderAndTheVirusBreaksBlocks()
        {
            On(() =>
            {
                Bomber[] bombers = NewGame(Keys.D1);
                Bomber binome = bombers[1], virus = bombers[3];
                // From its corner only left and down are free.
                Assert.True(binome.deltaMove.X < 0 || binome.deltaMove.Y > 0);
                Arena();

                // A dead end sends the binome right; it keeps going and leaves the block alone.
                Block wall = new Block(true, Cell(19, 1));
                // Left is blocked by the wall at 19,1, down by the pillar at 20,2 and up and right
                // by the border, so right is the only free direction.
                Place(binome, 20, 1);
                // The binome is put back on 20,1 every frame until it picks the only free
                // direction. The loop stops after 40 tries.
                for (int i = 0; i < 40 && binome.deltaMove.X <= 0; i++)
                {
                    Frame(30);
                    Place(binome, 20, 1);
                }
                // For twelve more 30 ms frames the binome keeps moving right instead of turning
                // back.
                for (int i = 0; i < 12; i++)
                {
                    Frame(30);
                    Assert.True(binome.deltaMove.X > 0);
                }
                // The binome leaves the destroyable wall standing over these frames.
                Assert.Contains(wall, Manager.spriteHard);

                // The virus is held between two destroyable blocks, one on each side.
                Block left = new Block(true, Cell(4, 1)), right = new Block(true, Cell(6, 1));
                for (int i = 0; i < 3; i++)
                {
                    Place(virus, 5, 1);
                    Frame(30);
                }
                Assert.DoesNotContain(left, Manager.spriteHard);
                Assert.DoesNotContain(right, Manager.spriteHard);
            });
        }

        [Fact]
        public void OnePlayerGameEndsWithLoseOrWin()
        {
            On(() =>
            {
                NewGame(Keys.D1);
                // The player drops a bomb on its start cell and never moves, so the blast kills
                // it.
                Press(Keys.Space);
                Frame(2600);
                Frame(17);
                // The frame after the death sets the lose mode; the end screen comes on the next
                // frame.
                Assert.Equal(mode.end1plose, Game1.gameMode);
                Frame(17);
                Assert.Equal("MenuEndLose1p", Assert.Single(Manager.spriteList).textureImage.Name);
                // Showing the end screen leaves the game in menuin, waiting for a start key.
                Assert.Equal(mode.menuin, Game1.gameMode);

                Bomber[] bombers = NewGame(Keys.D1);
                // Losing two of the three computer bombers does not end the game.
                bombers[1].Destroy();
                bombers[3].Destroy();
                Frame(17);
                Assert.Equal(mode.game1in, Game1.gameMode);
                bombers[2].Destroy();
                Frame(17);
                Frame(17);
                Assert.Equal("MenuEndWin1p", Assert.Single(Manager.spriteList).textureImage.Name);
                // From the win screen, the start key begins a new one-player game as from the
                // menu.
                Press(Keys.D1);
                Frame(17);
                Assert.Equal(mode.game1in, Game1.gameMode);
            });
        }

        [Fact]
        public void TwoPlayerGameEndsWithLoseOrWin()
        {
            On(() =>
            {
                Bomber[] bombers = NewGame(Keys.D2);
                bombers[0].Destroy();
                Frame(17);
                // The game goes on while the second player lives.
                Assert.Equal(mode.game2in, Game1.gameMode);
                bombers[1].Destroy();
                Frame(17);
                Frame(17);
                Assert.Equal("MenuEndLose2p", Assert.Single(Manager.spriteList).textureImage.Name);

                bombers = NewGame(Keys.D2);
                // Once all three other bombers are gone, the two-player game is won.
                bombers[1].Destroy();
                bombers[2].Destroy();
                bombers[3].Destroy();
                Frame(17);
                Frame(17);
                Assert.Equal("MenuEndWin2p", Assert.Single(Manager.spriteList).textureImage.Name);

                // The last two bombers die in the same blast.
                bombers = NewGame(Keys.D2);
                Arena();
                bombers[2].Destroy();
                bombers[3].Destroy();
                // The two players stand side by side, so fire 1 from the bomb at 3,1 reaches 4,1.
                Place(bombers[0], 3, 1);
                Place(bombers[1], 4, 1);
                Press(Keys.Tab);
                Frame(2600);
                Frame(17);
                // When both players die in the same blast, the result is a loss, not a win.
                Assert.Equal(mode.end2plose, Game1.gameMode);
                Frame(17);
                Assert.Equal("MenuEndLose2p", Assert.Single(Manager.spriteList).textureImage.Name);
            });
        }
    }
}
