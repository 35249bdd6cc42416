/*
 * Loads every asset the game asks for through the engine's resource manager, then unloads them.
 * Program's boot request list is joined with a fixed table of further paths, all put in one
 * ResourceGroup that is added under the root and loaded. The test waits for the group to load,
 * fetches each entry back by its name and type, then unloads the group and waits for it to report
 * unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AsyncResourceManager;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using Xunit;

namespace Flipper.Tests.Game
{
    [Collection("Game")]
    public class ContentTests
    {
        private readonly GameFixture mGame;

        public ContentTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// What the engine loads in LoadCommonResources, and what the game and the engine load
        /// straight through the content manager.
        /// </summary>
        private static readonly (string Path, Type Type)[] OtherLoads =
        {
            ("UeFonts/Console", typeof(SpriteFont)), ("UeFonts/ConsoleXbox", typeof(SpriteFont)), ("UeFonts/gamefont", typeof(SpriteFont)),
            ("UeFonts\\menufont", typeof(SpriteFont)), ("UeFonts\\diagnosticFont", typeof(SpriteFont)), ("UeFonts\\font", typeof(SpriteFont)),
            ("UeTextures\\blank", typeof(Texture2D)), ("UeTextures\\background", typeof(Texture2D)), ("UeTextures\\gradient", typeof(Texture2D)),
            ("UeShaders\\PlaneRendererEffect", typeof(Effect)), ("Fonts/defaultfont", typeof(SpriteFont)), ("Sprites/GUI/Fonts/fullmenufont", typeof(SpriteFont)),
            ("ftLogo", typeof(Texture2D)), ("gradient", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\loading", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\Main_Menu\\menu_selected", typeof(Texture2D)), ("Sprites\\GUI\\Menu\\Main_Menu\\menu_Options_FULL", typeof(Texture2D)),
            ("Sprites/GUI/Menu/Main_Menu/menu_BG", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\menu_credits", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Options_Menu\\OMenu_Selected", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Options_Menu\\OMenu_BG", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Options_Menu\\Omenu_Options_FULL", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_BG", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Options_Full", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_OFF", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_ON", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\Settings_arrows", typeof(Texture2D)), ("Sprites\\GUI\\Menu\\settings_volume_box", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\settings_volume_barra", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Controls_Menu\\controls_Comando", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_BG", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_Options_Full", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_selected", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_box", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_left", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_right", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_jump", typeof(Texture2D)), ("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_crouch", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\chapter_1_selected", typeof(Texture2D)), ("Sprites\\GUI\\Menu\\chapter_1_unselected", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\chapter_2_selected", typeof(Texture2D)), ("Sprites\\GUI\\Menu\\chapter_2_unselected", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\chapter_menu_back", typeof(Texture2D)), ("Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Selected", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Options_FULL", typeof(Texture2D)), ("Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_BG", typeof(Texture2D)),
            ("Sprites\\GUI\\Menu\\LevelFinished\\selected", typeof(Texture2D)), ("Sprites/GUI/Menu/LevelSelection/Cursor", typeof(Texture2D)),
        };

        /// <summary>
        /// An asset is covered only if it is in Program.ReqAlwaysList or OtherLoads, so a new
        /// direct content load needs a new entry in the table.
        /// </summary>
        [Fact]
        public void EveryAssetLoadsOnTheResourceWorkerAndUnloads()
        {
            // Program's boot list as Main built it (with the Decor scan), then the other loads.
            List<RequestPair> requests = Program.ReqAlwaysList.ToList();
            // Each extra load uses its path as its name as well, so the later lookup by name
            // reaches the same asset; the mixed '/' and '\' separators stay exactly as written.
            requests.AddRange(OtherLoads.Select(load => new RequestPair(load.Path, load.Path, load.Type)));
            ResourceGroup group = new ResourceGroup(new Request(requests), null);
            ResourceManager resources = mGame.Get(() => UnleashedEngine.Instance.GetResourceManager());
            // The group id returned here is the key for both LoadRequest and UnloadRequest below.
            string id = mGame.Get(() => resources.AddGroupToRoot(3000, group));

            // LoadRequest is called directly rather than through mGame, and completion is found
            // only by polling IsLoaded.
            resources.LoadRequest(id);
            // If the group does not report loaded within the WaitUntil limit of 300, the test
            // fails here, before any asset is fetched; the unload check below allows 30.
            Assert.True(mGame.WaitUntil(() => group.IsLoaded, 300));
            // This confirms the boot list included Decor entries, so the Decor assets are among
            // those loaded and checked.
            Assert.Contains(requests, r => r.Name.StartsWith("Decor/"));
            mGame.Do(() =>
            {
                foreach (RequestPair request in requests)
                {
                    // GetResource is generic and each entry's type is known only at run time, so
                    // it is called by reflection; for example ("ftLogo", Texture2D) becomes
                    // group.GetResource<Texture2D>("ftLogo").
                    object asset = typeof(ResourceGroup).GetMethod("GetResource").MakeGenericMethod(request.Type).Invoke(group, new object[] { request.Name });
                    // A null result fails the test for that single entry.
                    Assert.NotNull(asset);
                }
            });

            // After the unload request, IsLoaded must turn false within the WaitUntil limit of 30.
            resources.UnloadRequest(id);
            Assert.True(mGame.WaitUntil(() => !group.IsLoaded, 30));
        }
    }
}
