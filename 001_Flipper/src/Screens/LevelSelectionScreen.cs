/*
 * Level selection drawn over a horizontally scrolling tile map. LoadContent reads entry positions
 * from the map's object layers and adds one entry per configured level, choosing its sprite from
 * the saved progress. Draw eases the scroll offset toward the selected entry, moves the entries
 * with the tiles, and draws a stats bar for the selected level. HandleInput changes the selection
 * from the wheel, mouse hover, or left and right input, and calls UpdateStatsBar whenever the
 * selection changes.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;
using System.Collections.Generic;
using TiledLib;
using Flipper.Screens;
using Microsoft.Xna.Framework.Input.Touch;

#endregion

namespace Flipper.Screens
{
    public class LevelSelectionScreen : MenuScreen
    {
        #region Constants

        /// <summary>
        /// Duration in seconds of one camera scroll toward a newly selected entry.
        /// </summary>
        const float mTransitionTime = 0.7f;
        public static Color NormalTextColor = new Color(132, 155, 107);
        public static Color SelectedTextColor = new Color(46, 104, 74);

        #endregion

        #region Fields

        SpriteFont mBigFont;
        SpriteFont mSmallFont;

        /// <summary>
        /// Each pair is indexed by StarState, with one texture for the unselected state and one for
        /// the selected state.
        /// </summary>
        Texture2D[] mFirstRun = new Texture2D[2];
        Texture2D[] mShiny = new Texture2D[2];
        Texture2D[] mSpeed = new Texture2D[2];

        string mYourTimeString;
        string mBestTimeString;

        /// <summary>
        /// Holds the selected level's par time from LevelSettings, not the player's best; Draw
        /// compares the saved best time against it.
        /// </summary>
        double mBestTime;

        Rectangle mStatsBarSize;
        Rectangle mShinySize;
        Rectangle mFirstRunSize;
        Rectangle mSpeedSize;

        Vector2 mStatsBarPos;
        Vector2 mShinyPos;
        Vector2 mFirstRunPos;
        Vector2 mSpeedPos;

        Vector2 mLevelTextPosition;
        Vector2 mParTimeTextPosition;
        Vector2 mYourTimeTextPosition;

        Texture2D mStatsBar;

        /// <summary>
        /// Ratio of the virtual width to 1920; stats bar layout is computed in 1920-wide units and
        /// multiplied by this.
        /// </summary>
        float mStatsScale = 1.0f;

        /// <summary>
        /// True when the selected level's file name contains "flip"; the stats bar then shows the
        /// first-run icon in place of the speed icon and times.
        /// </summary>
        bool mIsFlip;
        #region mMap related
        /// <summary>
        /// Map-space positions in the order the map's objects list them; entry i is placed at
        /// coordinate i.
        /// </summary>
        List<Vector2> mLevelCoords; 

        Map mMap;

        float mTileHeight;
        /// <summary>
        /// mOffset is the current horizontal scroll in pixels and mEndOffset the target it eases
        /// toward; mCurIndex is the entry that last started a scroll and mCurTime the seconds since
        /// then.
        /// </summary>
        int mOffset = 0;

        int mEndOffset = 0;

        int mCurIndex = 0;
        float mCurTime = 0f;
        #endregion
        #endregion

        #region Initialization

        public LevelSelectionScreen(int level)
            : base("")
        {
            // UpdateStatsBar indexes LevelSettings.Levels and SavedProgress with this value, so it
            // must be a valid level index and progress must already be loaded.
            selectedEntry = level;
            UpdateStatsBar();

            GameManager.Instance.EnteredMenu();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            mMap = UnleashedEngine.Instance.GetResourceManager().GetResource<Map>("TiledMap");
            // Scales tile height so the whole map height fills the virtual height. Example:
            // virtual height 900 and a map of 30 tiles of 32 px (960 px) give ratio 0.9375 and a
            // tile height of 30.
            float ratio = (float)ScreenManager.VirutalResolution.Y / (float)(mMap.Height * mMap.TileHeight);
            mTileHeight = mMap.TileHeight * ratio;

            mLevelCoords = new List<Vector2>();

            //get the level coords
            foreach (Layer curLayer in mMap.Layers)
            {
                if (curLayer is MapObjectLayer)
                {
                    MapObjectLayer objLayer = curLayer as MapObjectLayer;

                    foreach (MapObject curObject in objLayer.Objects)
                    {
                        // Every object must have a GroupOf property or int.Parse throws. One
                        // object expands into GroupOf slots 118 px apart on one row. Example: an
                        // object at (200, 400) with GroupOf 3 gives (200, 400), (318, 400) and
                        // (436, 400).
                        int amountOfLevels = int.Parse(curObject.Properties["GroupOf"].RawValue);
                        for (int i = 0; i < amountOfLevels; i++)
                        {
                            mLevelCoords.Add(new Vector2(curObject.Bounds.X + (i * 118.0f), curObject.Bounds.Y));
                        }
                    }
                }
            }

            // Entries are added in level order, so entry index equals level index; when
            // SavedProgress is null no entries are added.
            for (int i = 0; i < GameManager.Instance.LevelSettings.Levels.Count; i++)
            {
                var curSave = SaveManager.Instance.SavedProgress;

                FlipperAdvancedMenuEntry levelNumberText;

                if (curSave != null)
                {
                    // Levels above LastUnlockedLevel get the locked sprite; of the others, a shiny
                    // sprite takes priority over the cleared sprite, and levels with no record
                    // show as unlocked.
                    if (i > curSave.LastUnlockedLevel)
                        levelNumberText = new FlipperAdvancedMenuEntry("LevelSel-Locked", i, "Sprites/GUI/Menu/LevelSelection/Cursor");
                    else
                    {
                        string asset = "LevelSel-Unlocked";
                        if (curSave.LevelData.ContainsKey(i))
                        {
                            if (curSave.LevelData[i].ShinyCount > 0)
                            {
                                asset = "LevelSel-Shiny";
                            }
                            else if (curSave.LevelData[i].Completed)
                            {
                                asset = "LevelSel-Clear";
                            }
                        }

                        levelNumberText = new FlipperAdvancedMenuEntry(asset, i, "Sprites/GUI/Menu/LevelSelection/Cursor");
                    }
                    MenuEntries.Add(levelNumberText);
                    // Entries are added after base.LoadContent has run, so each one loads its own
                    // content here.
                    levelNumberText.LoadContent();
                    levelNumberText.Selected += new EventHandler<PlayerIndexEventArgs>(LevelSelected);
                }
            }

            mBigFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("BigFont");
            mSmallFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("SmallFont");

            mStatsBar = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("statsBar");

            mFirstRun[(int)StarState.Unselected] = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("firstRunOff");
            mFirstRun[(int)StarState.Selected] = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("firstRunOn");

            mShiny[(int)StarState.Unselected] = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("shinyOff");
            mShiny[(int)StarState.Selected] = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("shinyOn");

            mSpeed[(int)StarState.Unselected] = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("speedOff");
            mSpeed[(int)StarState.Selected] = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("speedOn");

            // Example: a virtual width of 1280 gives a scale of about 0.667.
            mStatsScale = ScreenManager.VirutalResolution.X / 1920.0f;

            mStatsBarSize = new Rectangle(0, 0, mStatsBar.Width, mStatsBar.Height);
            // The bar is centered horizontally and sits against the bottom edge, with both its
            // width and its height scaled.
            mStatsBarPos = new Vector2(ScreenManager.VirutalResolution.X * .5f - mStatsBar.Width * .5f * mStatsScale, ScreenManager.VirutalResolution.Y - (mStatsBarSize.Height * mStatsScale));

            // Height and width are in unscaled 1920-wide units, and each position below multiplies
            // by mStatsScale at the end. Height is the bar's vertical middle plus 10.
            float height = ((float)ScreenManager.VirutalResolution.Y / mStatsScale) - (mStatsBarSize.Height * .5f) + 10;
            float width = mStatsBarPos.X / mStatsScale;
            Vector2 textSize = mBigFont.MeasureString("Level");
            mLevelTextPosition = new Vector2(width + 100, height + 5 - (textSize.Y * .5f)) * mStatsScale;

            mShinySize = new Rectangle(0, 0, mShiny[0].Width, mShiny[0].Height);
            mShinyPos = new Vector2(width + 350, height - mShiny[0].Height * .5f) * mStatsScale;

            // After the two additions the speed and first-run icons both sit 480 units right of
            // the bar's left edge; they share one slot because Draw shows only one of them.
            width += 350;

            mSpeedSize = new Rectangle(0, 0, mSpeed[0].Width, mSpeed[0].Height);
            mSpeedPos = new Vector2(width + 130, height - mSpeed[0].Height * .5f) * mStatsScale;

            width += 130;

            mFirstRunSize = new Rectangle(0, 0, mFirstRun[0].Width, mFirstRun[0].Height);
            mFirstRunPos = new Vector2(width, height - mFirstRun[0].Height * .5f) * mStatsScale;
            


            textSize = mSmallFont.MeasureString("Par");
            // Par and best-time lines are placed 200 units further right, centered one text height
            // apart around height minus 10.
            mParTimeTextPosition = new Vector2(width + 200, height - 10 - (textSize.Y * .5f)) * mStatsScale;
            mYourTimeTextPosition = new Vector2(width + 200, height - 10 + (textSize.Y * .5f)) * mStatsScale;

            // Runs again now that the save data and level settings are loaded, refreshing the
            // strings shown on the bar.
            UpdateStatsBar();
        }

        protected override void OnResolutionChanged(object o, EventArgs args)
        {
            base.OnResolutionChanged(o, args);

            // Only the tile height depends on the vertical resolution, so it is recomputed here.
            float ratio = (float)ScreenManager.VirutalResolution.Y / (float)(mMap.Height * mMap.TileHeight);
            mTileHeight = mMap.TileHeight * ratio;
        }

        #region Options

        private void LevelSelected(object sender, PlayerIndexEventArgs e)
        {
            var menu = sender as FlipperAdvancedMenuEntry; 

            var curSave = SaveManager.Instance.SavedProgress;
            // Locked entries can still be selected and clicked, so the unlock check is repeated
            // before a game screen is loaded.
            if (curSave != null && menu.LevelIndex <= curSave.LastUnlockedLevel)
                FlipperLoadingScreen.Load(ScreenManager, true, PlayerIndex.One, new FlipperGameScreen(menu.LevelIndex));
        }

        protected override void UpdateMenuEntryLocations()
        {
            int height = ScreenManager.VirutalResolution.Y;
            Vector2 position;
            for (int i = 0; i < menuEntries.Count; i++)
            {
                IMenuEntry menuEntry = menuEntries[i];
                if (i < mLevelCoords.Count)
                {
                    // X stays in unscaled map pixels shifted by the scroll, while Y is scaled by
                    // the same ratio as the tile height, so entries line up with the drawn tiles.
                    position = new Vector2(mLevelCoords[i].X - mOffset, mLevelCoords[i].Y * height / (mMap.Height * mMap.TileHeight));
                    menuEntry.Position = position;
                }
            }
        }

        // When the user cancels the menu, leave this screen
        protected override void OnCancel(PlayerIndex playerIndex)
        {



            ExitScreen();
        }

        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime,
                                               bool otherScreenHasFocus,
                                               bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!coveredByOtherScreen)
            {
                GameManager.Instance.PlayingMusic = true;
                GameManager.Instance.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Uses only the milliseconds part of the frame time, converted to seconds.
            mCurTime += gameTime.ElapsedGameTime.Milliseconds * 0.001f;

            if (mCurTime < mTransitionTime)
            {
                // SmoothStep starts from the current offset, not the offset at the start of the
                // scroll, so each frame moves a fraction of the remaining distance until the
                // transition time ends and the offset snaps to the target.
                mOffset = (int)MathHelper.SmoothStep(mOffset, mEndOffset, mCurTime / mTransitionTime);
            }
            else
            {
                mOffset = mEndOffset;
            }
            // Entry positions are recomputed after the offset changes so the entries scroll in
            // step with the tiles drawn below.
            UpdateMenuEntryLocations();

            SpriteBatch batch = ScreenManager.SpriteBatch;
            batch.Begin();

            foreach (Layer curLayer in mMap.Layers)
            {
                if (curLayer is TileLayer)
                {
                    TileLayer tileLayer = curLayer as TileLayer;
                    for (int y = 0; y < tileLayer.Height; y++)
                    {
                        for (int x = 0; x < tileLayer.Width; x++)
                        {
                            Tile tile = tileLayer.Tiles[x, y];

                            if (tile != null)
                            {

                                // Tile x uses the unscaled tile width minus the scroll; y uses
                                // floor for the top and ceiling for the height, so scaled rows
                                // overlap rather than leave gaps.
                                batch.Draw(tile.Texture, new Rectangle(-mOffset + x * mMap.TileWidth, (int)Math.Floor(y * mTileHeight), mMap.TileWidth, (int)Math.Ceiling(mTileHeight)), tile.Source, Color.White);
                            }  
                        }
                    }
                }
            }

            int middleOfScreenNotSaturn = (int)(ScreenManager.VirutalResolution.X * 0.5f);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                IMenuEntry levelNumberText = menuEntries[i];
                bool isSelected = IsActive && (i == selectedEntry);

                //animate camera
                
                if (isSelected && Math.Abs(levelNumberText.Position.X - middleOfScreenNotSaturn) > 300 && mCurIndex != i)
                {
                    int oldOffset = mEndOffset;
                    if (levelNumberText.Position.X - mOffset > middleOfScreenNotSaturn)
                    {
                        // Example: screen width 1280 (center 640) and an entry at x 1100 with
                        // offset 0 give a target of 0 + 1100 - 640 + 50 = 510.
                        mEndOffset = mOffset + (int)levelNumberText.Position.X - middleOfScreenNotSaturn + 50;
                    }
                    else
                    {
                        mEndOffset = mOffset + (int)levelNumberText.Position.X - middleOfScreenNotSaturn - 50;
                }
                    

                    // The target is kept between 0 and the map's pixel width minus the screen
                    // width, so the view never goes past either edge of the map.
                    mEndOffset = (int)MathHelper.Clamp(mEndOffset, 0, mMap.Width * mMap.TileWidth - ScreenManager.VirutalResolution.X);

                    // The timer restarts only when the target actually changes, so an entry near
                    // an edge whose clamped target matches the old one does not restart the ease.
                    if (mEndOffset != oldOffset)
                    {
                        mCurTime = 0;
                        mCurIndex = i;
                    }
                }



                levelNumberText.Draw(this, isSelected, gameTime);
            }

            batch.Draw(mStatsBar, mStatsBarPos, mStatsBarSize, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);

            batch.DrawString(mBigFont, "Level " + (selectedEntry + 1), mLevelTextPosition, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);

            int shiny = 0;
            int speed = 0;
            int firstRun = 0;

            var curSave = SaveManager.Instance.SavedProgress;

            if (curSave.LevelData.ContainsKey(selectedEntry))
            {
                var levelDate = curSave.LevelData[selectedEntry];
                shiny = 0;
                if (levelDate.ShinyCount > 0)
                {
                    shiny = (int)StarState.Selected;
                }

                speed = (int)StarState.Unselected;

                // The speed icon lights when no par time is set or the saved best is at or under
                // par. Example: par 30.0 and best 28.5 light it.
                if (mBestTime == 0 || levelDate.BestTime <= mBestTime)
                    speed = (int)StarState.Selected;

                firstRun = (int)StarState.Selected;

                // Save keeps the lowest death count ever recorded, so one deathless completion
                // keeps the first-run icon lit.
                if (levelDate.DeathCount > 0)
                    firstRun = (int)StarState.Unselected;
            }

            batch.Draw(mShiny[shiny], mShinyPos, mShinySize, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);
            
            if (!mIsFlip)
            {
                batch.Draw(mSpeed[speed], mSpeedPos, mSpeedSize, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);
                
                batch.DrawString(mSmallFont, mYourTimeString, mYourTimeTextPosition, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);
                batch.DrawString(mSmallFont, mBestTimeString, mParTimeTextPosition, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);
            }
            else
                batch.Draw(mFirstRun[firstRun], mFirstRunPos, mFirstRunSize, Color.White, 0.0f, Vector2.Zero, mStatsScale, SpriteEffects.None, 0.0f);
            
            batch.End();
        }

        private void UpdateStatsBar()
        {
            // selectedEntry must be a valid index into Levels; the test ignores case.
            mIsFlip = GameManager.Instance.LevelSettings.Levels[selectedEntry].FileName.ToLower().Contains("flip");

            
            //get best times
            var curSave = SaveManager.Instance.SavedProgress;
            

            if (curSave.LevelData.ContainsKey(selectedEntry))
            {
                // The "Best" line shows the player's saved time and the "Par" line below shows the
                // level's par time.
                mYourTimeString = "Best: " + SaveManager.Instance.FormatTime(SaveManager.Instance.GetBestTime(selectedEntry));

                
            }
            else
                mYourTimeString = "Best: 00.00";

            mBestTime = GameManager.Instance.LevelSettings.Levels[selectedEntry].ParTime;
            mBestTimeString = "Par: " + SaveManager.Instance.FormatTime(mBestTime);
        }

        /// <summary>
        /// The hit area is a 90 by 90 square centered on the entry's position.
        /// </summary>
        protected virtual Rectangle GetMenuEntryHitBounds(IMenuEntry entry)
        {
            // the hit bounds are a fixed square centered on the entry's position
            return new Rectangle(
                (int)(entry.Position.X - 45f),
                (int)(entry.Position.Y - 45f),
                90,
                90);
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(UeInputState input)
        {
            int oldEntry = selectedEntry;

            // Scrolling the wheel down moves to the next entry and up to the previous one,
            // wrapping around at both ends.
            if (input.GetMouseWheelValue() < 0)
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }
            else if (input.GetMouseWheelValue() > 0)
            {
                selectedEntry--;
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }

            // Once a release of the left button has been seen, the flag stays set, so a click only
            // selects after the button has been let go at least once.
            if (!mWasMouseReleased)
                mWasMouseReleased = input.IsLeftMouseButtonReleased();
            // Hover selection waits until the scroll has finished, because entry positions move
            // while the camera eases.
            if (input.DidMouseMove() && mCurTime >= mTransitionTime)
            {
                // look for any entry that uses the mouse position
                for (int i = 0; i < menuEntries.Count; ++i)
                {
                    IMenuEntry menuEntry = menuEntries[i];
                    if (GetMenuEntryHitBounds(menuEntry).Contains(input.GetMousePosition()))
                    {
                        selectedEntry = i;
                        // select this entry
                    }
                }
            }

            // A click accepts whatever entry is selected, including one picked by the wheel or
            // keys while the mouse is over no entry.
            if (mWasMouseReleased && input.IsLeftMouseButtonPressed())
            {
                OnSelectEntry(selectedEntry, PlayerIndex.One);
            }

            if (input.IsMenuLeft(ControllingPlayer))
            {
                // move to the previous menu entry
                selectedEntry--;
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }
            if (input.IsMenuRight(ControllingPlayer))
            {
                // move to the next menu entry
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }

            PlayerIndex playerIndex;
            // accept or cancel the menu? we pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer,
                                             out playerIndex))
            {
                OnCancel(playerIndex);
            }

            // The gamepad Back button cancels the menu, the same as the menu cancel input.
            if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }

            // The stats bar text is rebuilt only when the selection changed this frame.
            if (oldEntry != selectedEntry)
                UpdateStatsBar();
        }


        #endregion

        #endregion
    }
}
