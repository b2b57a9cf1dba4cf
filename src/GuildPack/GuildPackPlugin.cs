/*
 * Registers guild-themed build pieces and items with the game when the plugin starts, sets up one
 * server-synchronised config setting, and reloads the config file whenever it changes on disk.
 * Awake runs once. It first binds the lock setting through config, which binds it in BepInEx and
 * also registers it with the shared static ConfigSync. It then creates eight banners, eight flags,
 * eight shields and seventeen capes through PieceManager and ItemManager. Last, it starts the file
 * watcher and applies Harmony patches. The watcher drives ReadConfigValues, and OnDestroy writes
 * the config back when the plugin object is destroyed.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using UnityEngine;

namespace GuildPack
{
    /// <summary>
    /// BepInEx identifies this plugin by ModGUID, which is the author and mod name joined by a dot,
    /// together with its display name and version.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class GuildPackPlugin : BaseUnityPlugin
    {
        internal const string ModName = "GuildPack";
        internal const string ModVersion = "0.0.2";
        internal const string Author = "quaririx";
        /// <summary>
        /// One string serves as the plugin ID, the ServerSync name, the Harmony ID and the stem of
        /// the config file name. Changing it renames the config file and also changes the name
        /// ServerSync peers match on.
        /// </summary>
        private const string ModGUID = Author + "." + ModName;
        /// <summary>
        /// This is the GUID plus ".cfg". It is also the filter the watcher uses, so the watcher and
        /// the reload check look at the same name.
        /// </summary>
        private static string ConfigFileName = ModGUID + ".cfg";
        /// <summary>
        /// BaseUnityPlugin names its Config file after the plugin GUID in this same folder, so this
        /// path points at the file that Config reads and Reload re-reads.
        /// </summary>
        private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;
        /// <summary>
        /// The logger is static, so any class in the mod can log under the mod name without needing
        /// the plugin instance.
        /// </summary>
        public static readonly ManualLogSource GPLogger = BepInEx.Logging.Logger.CreateLogSource(ModName);
        /// <summary>
        /// ServerSync checks a peer's CurrentVersion against MinimumRequiredVersion. Setting both
        /// to ModVersion means a peer running a version below 0.0.2 fails that check.
        /// </summary>
        private static readonly ConfigSync ConfigSync = new(ModGUID)
            { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion };
        /// <summary>
        /// This Harmony instance is keyed by ModGUID. PatchAll at the end of Awake applies its
        /// patches from this assembly.
        /// </summary>
        private readonly Harmony _harmony = new(ModGUID);


        /// <summary>
        /// The order inside Awake is deliberate. The lock setting is bound and registered first.
        /// The pieces and items are declared next. The watcher and Harmony patches come only after
        /// everything above exists.
        /// </summary>
        public void Awake()
        {
            // This binds a synced entry whose default is true. The string overload wraps the text,
            // so the saved description reads "Force Server Config [Synced with Server]".
            _serverConfigLocked = config("General", "Force Server Config", true, "Force Server Config", true);
            // This makes the entry ServerSync's lock: while it is true on the server, the server's
            // values for synced entries are forced onto clients. The field holds null! until the
            // line above assigns it, so this call cannot be moved earlier.
            ConfigSync.AddLockingConfigEntry(_serverConfigLocked);

            // Each banner block creates a build piece from the prefab named in the second
            // argument, taken from the "clanpack" bundle in the "assets" folder. The block then
            // sets its English name, description and build cost. The prefab name is the lookup key
            // into the bundle.
            var Banner = new PieceManager.BuildPiece("clanpack", "BannerBlack", "assets");
            Banner.Name.English("Banner Black");
            Banner.Description.English("A Sons of Odin Guild Banner.");
            // A banner costs 1 Bronze, 1 Iron and 4 DeerHide, the same for all eight banners. The
            // item names are the game's prefab names, not display names.
            Banner.RequiredItems.Add("Bronze", 1, false);
            Banner.RequiredItems.Add("Iron", 1, false);
            Banner.RequiredItems.Add("DeerHide", 4, false);

            var Banner1 = new PieceManager.BuildPiece("clanpack", "BannerBlue", "assets");
            Banner1.Name.English("Banner Blue");
            Banner1.Description.English("A Cruzaders Guild Banner.");
            Banner1.RequiredItems.Add("Bronze", 1, false);
            Banner1.RequiredItems.Add("Iron", 1, false);
            Banner1.RequiredItems.Add("DeerHide", 4, false);

            var Banner2 = new PieceManager.BuildPiece("clanpack", "BannerGreen", "assets");
            Banner2.Name.English("Banner Green");
            Banner2.Description.English("A Varegues Guild Banner.");
            Banner2.RequiredItems.Add("Bronze", 1, false);
            Banner2.RequiredItems.Add("Iron", 1, false);
            Banner2.RequiredItems.Add("DeerHide", 4, false);

            var Banner4 = new PieceManager.BuildPiece("clanpack", "BannerGrey", "assets");
            Banner4.Name.English("Banner Grey");
            Banner4.Description.English("A Fenrirs Guild Banner.");
            Banner4.RequiredItems.Add("Bronze", 1, false);
            Banner4.RequiredItems.Add("Iron", 1, false);
            Banner4.RequiredItems.Add("DeerHide", 4, false);

            var Banner5 = new PieceManager.BuildPiece("clanpack", "BannerPink", "assets");
            Banner5.Name.English("Banner Pink");
            Banner5.Description.English("A Traders Guild Banner.");
            Banner5.RequiredItems.Add("Bronze", 1, false);
            Banner5.RequiredItems.Add("Iron", 1, false);
            Banner5.RequiredItems.Add("DeerHide", 4, false);

            var Banner6 = new PieceManager.BuildPiece("clanpack", "BannerPurple", "assets");
            Banner6.Name.English("Banner Purple");
            Banner6.Description.English("A Valkyrians Guild Banner.");
            Banner6.RequiredItems.Add("Bronze", 1, false);
            Banner6.RequiredItems.Add("Iron", 1, false);
            Banner6.RequiredItems.Add("DeerHide", 4, false);

            var Banner8 = new PieceManager.BuildPiece("clanpack", "BannerRed", "assets");
            Banner8.Name.English("Banner Red");
            Banner8.Description.English("A Dragons Guild Banner.");
            Banner8.RequiredItems.Add("Bronze", 1, false);
            Banner8.RequiredItems.Add("Iron", 1, false);
            Banner8.RequiredItems.Add("DeerHide", 4, false);

            var Banner9 = new PieceManager.BuildPiece("clanpack", "BannerYellow", "assets");
            Banner9.Name.English("Banner Yellow");
            Banner9.Description.English("A Ravens Guild Banner.");
            Banner9.RequiredItems.Add("Bronze", 1, false);
            Banner9.RequiredItems.Add("Iron", 1, false);
            Banner9.RequiredItems.Add("DeerHide", 4, false);

            // Flags use the same materials as banners at a higher cost: 2 Bronze, 2 Iron and 5
            // DeerHide. Building every banner and every flag once therefore takes 8×1 + 8×2 = 24
            // Bronze, 24 Iron and 8×4 + 8×5 = 72 DeerHide.
            var Flag10 = new PieceManager.BuildPiece("clanpack", "FlagBlack", "assets");
            Flag10.Name.English("Flag Black");
            Flag10.Description.English("A Sons of Odin Guild Flag.");
            Flag10.RequiredItems.Add("Bronze", 2, false);
            Flag10.RequiredItems.Add("Iron", 2, false);
            Flag10.RequiredItems.Add("DeerHide", 5, false);

            var Flag11 = new PieceManager.BuildPiece("clanpack", "FlagBlue", "assets");
            Flag11.Name.English("Flag Blue");
            Flag11.Description.English("A Cruzaders Guild Flag.");
            Flag11.RequiredItems.Add("Bronze", 2, false);
            Flag11.RequiredItems.Add("Iron", 2, false);
            Flag11.RequiredItems.Add("DeerHide", 5, false);

            var Flag12 = new PieceManager.BuildPiece("clanpack", "FlagGreen", "assets");
            Flag12.Name.English("Flag Green");
            Flag12.Description.English("A Varegues Guild Flag.");
            Flag12.RequiredItems.Add("Bronze", 2, false);
            Flag12.RequiredItems.Add("Iron", 2, false);
            Flag12.RequiredItems.Add("DeerHide", 5, false);

            var Flag14 = new PieceManager.BuildPiece("clanpack", "FlagGrey", "assets");
            Flag14.Name.English("Flag Grey");
            Flag14.Description.English("A Fenrirs Guild Flag.");
            Flag14.RequiredItems.Add("Bronze", 2, false);
            Flag14.RequiredItems.Add("Iron", 2, false);
            Flag14.RequiredItems.Add("DeerHide", 5, false);

            var Flag15 = new PieceManager.BuildPiece("clanpack", "FlagPink", "assets");
            Flag15.Name.English("Flag Pink");
            Flag15.Description.English("A Traders Guild Flag.");
            Flag15.RequiredItems.Add("Bronze", 2, false);
            Flag15.RequiredItems.Add("Iron", 2, false);
            Flag15.RequiredItems.Add("DeerHide", 5, false);

            var Flag16 = new PieceManager.BuildPiece("clanpack", "FlagPurple", "assets");
            Flag16.Name.English("Flag Purple");
            Flag16.Description.English("A Valkyrians Guild Flag.");
            Flag16.RequiredItems.Add("Bronze", 2, false);
            Flag16.RequiredItems.Add("Iron", 2, false);
            Flag16.RequiredItems.Add("DeerHide", 5, false);

            var Flag18 = new PieceManager.BuildPiece("clanpack", "FlagRed", "assets");
            Flag18.Name.English("Flag Red");
            Flag18.Description.English("A Dragon Guild Flag.");
            Flag18.RequiredItems.Add("Bronze", 2, false);
            Flag18.RequiredItems.Add("Iron", 2, false);
            Flag18.RequiredItems.Add("DeerHide", 5, false);

            var Flag19 = new PieceManager.BuildPiece("clanpack", "FlagYellow", "assets");
            Flag19.Name.English("Flag Yellow");
            Flag19.Description.English("A Ravers Guild Flag.");
            Flag19.RequiredItems.Add("Bronze", 2, false);
            Flag19.RequiredItems.Add("Iron", 2, false);
            Flag19.RequiredItems.Add("DeerHide", 5, false);


            // Shields are items rather than build pieces. ItemManager.Item loads the prefab from
            // the same bundle and folder. Every shield block below repeats this one, changing only
            // the prefab, name and description.
            var Shield = new ItemManager.Item("clanpack", "ClanShieldBlack", "assets");
            Shield.Name.English("Clan Shield Black");
            Shield.Description.English("A Sons of Odin Guild Shield.");
            // Shields are crafted at the Forge, which must be at station level 3 or higher.
            Shield.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            // The first craft costs 5 each of Iron, Silver, FineWood and LeatherScraps, 20 items
            // in all.
            Shield.RequiredItems.Add("Iron", 5);
            Shield.RequiredItems.Add("Silver", 5);
            Shield.RequiredItems.Add("FineWood", 5);
            Shield.RequiredItems.Add("LeatherScraps", 5);
            // This is a separate cost list, used when raising a shield's quality: 2 Iron, 2
            // Silver, 1 FineWood and 1 LeatherScraps.
            Shield.RequiredUpgradeItems.Add("Iron", 2);
            Shield.RequiredUpgradeItems.Add("Silver", 2);
            Shield.RequiredUpgradeItems.Add("FineWood", 1);
            Shield.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield1 = new ItemManager.Item("clanpack", "ClanShieldBlue", "assets");
            Shield1.Name.English("Clan Shield Blue");
            Shield1.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield1.Description.English("A Cruzaders Guild Shield.");
            Shield1.RequiredItems.Add("Iron", 5);
            Shield1.RequiredItems.Add("Silver", 5);
            Shield1.RequiredItems.Add("FineWood", 5);
            Shield1.RequiredItems.Add("LeatherScraps", 5);
            Shield1.RequiredUpgradeItems.Add("Iron", 2);
            Shield1.RequiredUpgradeItems.Add("Silver", 2);
            Shield1.RequiredUpgradeItems.Add("FineWood", 1);
            Shield1.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield2 = new ItemManager.Item("clanpack", "ClanShieldGreen", "assets");
            Shield2.Name.English("Clan Shield Green");
            Shield2.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield2.Description.English("A Varegues Guild Shield.");
            Shield2.RequiredItems.Add("Iron", 5);
            Shield2.RequiredItems.Add("Silver", 5);
            Shield2.RequiredItems.Add("FineWood", 5);
            Shield2.RequiredItems.Add("LeatherScraps", 5);
            Shield2.RequiredUpgradeItems.Add("Iron", 2);
            Shield2.RequiredUpgradeItems.Add("Silver", 2);
            Shield2.RequiredUpgradeItems.Add("FineWood", 1);
            Shield2.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield4 = new ItemManager.Item("clanpack", "ClanShieldGrey", "assets");
            Shield4.Name.English("Clan Shield Grey");
            Shield4.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield4.Description.English("A Fenrirs Guild Shield.");
            Shield4.RequiredItems.Add("Iron", 5);
            Shield4.RequiredItems.Add("Silver", 5);
            Shield4.RequiredItems.Add("FineWood", 5);
            Shield4.RequiredItems.Add("LeatherScraps", 5);
            Shield4.RequiredUpgradeItems.Add("Iron", 2);
            Shield4.RequiredUpgradeItems.Add("Silver", 2);
            Shield4.RequiredUpgradeItems.Add("FineWood", 1);
            Shield4.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield5 = new ItemManager.Item("clanpack", "ClanShieldPink", "assets");
            Shield5.Name.English("Clan Shield Pink");
            Shield5.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield5.Description.English("A Traders Guild Shield.");
            Shield5.RequiredItems.Add("Iron", 5);
            Shield5.RequiredItems.Add("Silver", 5);
            Shield5.RequiredItems.Add("FineWood", 5);
            Shield5.RequiredItems.Add("LeatherScraps", 5);
            Shield5.RequiredUpgradeItems.Add("Iron", 2);
            Shield5.RequiredUpgradeItems.Add("Silver", 2);
            Shield5.RequiredUpgradeItems.Add("FineWood", 1);
            Shield5.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield6 = new ItemManager.Item("clanpack", "ClanShieldPurple", "assets");
            Shield6.Name.English("Clan Shield Purple");
            Shield6.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield6.Description.English("A Valkyrians Guild Shield.");
            Shield6.RequiredItems.Add("Iron", 5);
            Shield6.RequiredItems.Add("Silver", 5);
            Shield6.RequiredItems.Add("FineWood", 5);
            Shield6.RequiredItems.Add("LeatherScraps", 5);
            Shield6.RequiredUpgradeItems.Add("Iron", 2);
            Shield6.RequiredUpgradeItems.Add("Silver", 2);
            Shield6.RequiredUpgradeItems.Add("FineWood", 1);
            Shield6.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield8 = new ItemManager.Item("clanpack", "ClanShieldRed", "assets");
            Shield8.Name.English("Clan Shield Red");
            Shield8.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield8.Description.English("A Dragons Guild Shield.");
            Shield8.RequiredItems.Add("Iron", 5);
            Shield8.RequiredItems.Add("Silver", 5);
            Shield8.RequiredItems.Add("FineWood", 5);
            Shield8.RequiredItems.Add("LeatherScraps", 5);
            Shield8.RequiredUpgradeItems.Add("Iron", 2);
            Shield8.RequiredUpgradeItems.Add("Silver", 2);
            Shield8.RequiredUpgradeItems.Add("FineWood", 1);
            Shield8.RequiredUpgradeItems.Add("LeatherScraps", 1);

            var Shield9 = new ItemManager.Item("clanpack", "ClanShieldYellow", "assets");
            Shield9.Name.English("Clan Shield Yellow");
            Shield9.Crafting.Add(ItemManager.CraftingTable.Forge, 3);
            Shield9.Description.English("A Ravens Guild Shield.");
            Shield9.RequiredItems.Add("Iron", 5);
            Shield9.RequiredItems.Add("Silver", 5);
            Shield9.RequiredItems.Add("FineWood", 5);
            Shield9.RequiredItems.Add("LeatherScraps", 5);
            Shield9.RequiredUpgradeItems.Add("Iron", 2);
            Shield9.RequiredUpgradeItems.Add("Silver", 2);
            Shield9.RequiredUpgradeItems.Add("FineWood", 1);
            Shield9.RequiredUpgradeItems.Add("LeatherScraps", 1);


            // The admin cape is only named and described here. Unlike the other sixteen capes, it
            // gets no crafting station or recipe entries.
            var Cape = new ItemManager.Item("clanpack", "CapeADM", "assets");
            Cape.Name.English("Cape Admin");
            Cape.Description.English("An Admin Cape.");

            // Plain capes come in eight colours. Each is crafted at Workbench level 1 from 8
            // DeerHide, 5 BoneFragments and 4 LeatherScraps, and upgraded with 2 of each. Nothing
            // in this code sets the stealth effect; the description text only mentions it.
            var Cape1 = new ItemManager.Item("clanpack", "CapeBlack", "assets");
            Cape1.Name.English("Cape Black");
            Cape1.Description.English("A Sons of Odin Guild Cape.(Stealth)");
            Cape1.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape1.RequiredItems.Add("DeerHide", 8);
            Cape1.RequiredItems.Add("BoneFragments", 5);
            Cape1.RequiredItems.Add("LeatherScraps", 4);
            Cape1.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape1.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape1.RequiredUpgradeItems.Add("LeatherScraps", 2);

            // Each colour also has an Ice variant, crafted at Forge level 2 from 8 WolfPelt, 4
            // Silver and 2 WolfFang, and upgraded with 2, 2 and 1 of them. The blocks alternate
            // plain then Ice, ending with CapeYellowIce.
            var Cape2 = new ItemManager.Item("clanpack", "CapeBlackIce", "assets");
            Cape2.Name.English("Cape Black Ice");
            Cape2.Description.English("A Sons of Odin Guild Cape.(Stealth and Frozen protection)");
            Cape2.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape2.RequiredItems.Add("WolfPelt", 8);
            Cape2.RequiredItems.Add("Silver", 4);
            Cape2.RequiredItems.Add("WolfFang", 2);
            Cape2.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape2.RequiredUpgradeItems.Add("Silver", 2);
            Cape2.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape3 = new ItemManager.Item("clanpack", "CapeBlue", "assets");
            Cape3.Name.English("Cape Blue");
            Cape3.Description.English("A Cruzaders Guild Cape.(Stealth)");
            Cape3.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape3.RequiredItems.Add("DeerHide", 8);
            Cape3.RequiredItems.Add("BoneFragments", 5);
            Cape3.RequiredItems.Add("LeatherScraps", 4);
            Cape3.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape3.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape3.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape4 = new ItemManager.Item("clanpack", "CapeBlueIce", "assets");
            Cape4.Name.English("Cape Blue Ice");
            Cape4.Description.English("A Cruzaders Guild Cape.(Stealth and Frozen protection)");
            Cape4.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape4.RequiredItems.Add("WolfPelt", 8);
            Cape4.RequiredItems.Add("Silver", 4);
            Cape4.RequiredItems.Add("WolfFang", 2);
            Cape4.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape4.RequiredUpgradeItems.Add("Silver", 2);
            Cape4.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape5 = new ItemManager.Item("clanpack", "CapeGreen", "assets");
            Cape5.Name.English("Cape Green");
            Cape5.Description.English("A Varegues Guild Cape.(Stealth)");
            Cape5.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape5.RequiredItems.Add("DeerHide", 8);
            Cape5.RequiredItems.Add("BoneFragments", 5);
            Cape5.RequiredItems.Add("LeatherScraps", 4);
            Cape5.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape5.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape5.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape6 = new ItemManager.Item("clanpack", "CapeGreenIce", "assets");
            Cape6.Name.English("Cape Green Ice");
            Cape6.Description.English("A Varegues Guild Cape.(Stealth and Frozen protection)");
            Cape6.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape6.RequiredItems.Add("WolfPelt", 8);
            Cape6.RequiredItems.Add("Silver", 4);
            Cape6.RequiredItems.Add("WolfFang", 2);
            Cape6.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape6.RequiredUpgradeItems.Add("Silver", 2);
            Cape6.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape7 = new ItemManager.Item("clanpack", "CapeGrey", "assets");
            Cape7.Name.English("Cape Grey");
            Cape7.Description.English("A Fenrirs Guild Cape.(Stealth)");
            Cape7.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape7.RequiredItems.Add("DeerHide", 8);
            Cape7.RequiredItems.Add("BoneFragments", 5);
            Cape7.RequiredItems.Add("LeatherScraps", 4);
            Cape7.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape7.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape7.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape8 = new ItemManager.Item("clanpack", "CapeGreyIce", "assets");
            Cape8.Name.English("Cape Grey Ice");
            Cape8.Description.English("A Fenrirs Guild Cape.(Stealth and Frozen protection)");
            Cape8.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape8.RequiredItems.Add("WolfPelt", 8);
            Cape8.RequiredItems.Add("Silver", 4);
            Cape8.RequiredItems.Add("WolfFang", 2);
            Cape8.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape8.RequiredUpgradeItems.Add("Silver", 2);
            Cape8.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape9 = new ItemManager.Item("clanpack", "CapePink", "assets");
            Cape9.Name.English("Cape Pink");
            Cape9.Description.English("A Traders Guild Cape.(Stealth)");
            Cape9.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape9.RequiredItems.Add("DeerHide", 8);
            Cape9.RequiredItems.Add("BoneFragments", 5);
            Cape9.RequiredItems.Add("LeatherScraps", 4);
            Cape9.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape9.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape9.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape10 = new ItemManager.Item("clanpack", "CapePinkIce", "assets");
            Cape10.Name.English("Cape Pink Ice");
            Cape10.Description.English("A Traders Guild Cape.(Stealth and Frozen protection)");
            Cape10.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape10.RequiredItems.Add("WolfPelt", 8);
            Cape10.RequiredItems.Add("Silver", 4);
            Cape10.RequiredItems.Add("WolfFang", 2);
            Cape10.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape10.RequiredUpgradeItems.Add("Silver", 2);
            Cape10.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape11 = new ItemManager.Item("clanpack", "CapePurple", "assets");
            Cape11.Name.English("Cape Purple");
            Cape11.Description.English("A Valkyrians Guild Cape.(Stealth)");
            Cape11.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape11.RequiredItems.Add("DeerHide", 8);
            Cape11.RequiredItems.Add("BoneFragments", 5);
            Cape11.RequiredItems.Add("LeatherScraps", 4);
            Cape11.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape11.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape11.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape12 = new ItemManager.Item("clanpack", "CapePurpleIce", "assets");
            Cape12.Name.English("Cape Purple Ice");
            Cape12.Description.English("A Valkyrians Guild Cape.(Stealth and Frozen protection)");
            Cape12.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape12.RequiredItems.Add("WolfPelt", 8);
            Cape12.RequiredItems.Add("Silver", 4);
            Cape12.RequiredItems.Add("WolfFang", 2);
            Cape12.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape12.RequiredUpgradeItems.Add("Silver", 2);
            Cape12.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape13 = new ItemManager.Item("clanpack", "CapeRed", "assets");
            Cape13.Name.English("Cape Red");
            Cape13.Description.English("A Dragons Guild Cape.(Stealth)");
            Cape13.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape13.RequiredItems.Add("DeerHide", 8);
            Cape13.RequiredItems.Add("BoneFragments", 5);
            Cape13.RequiredItems.Add("LeatherScraps", 4);
            Cape13.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape13.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape13.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape14 = new ItemManager.Item("clanpack", "CapeRedIce", "assets");
            Cape14.Name.English("Cape Red Ice");
            Cape14.Description.English("A Dragons Guild Cape.(Stealth and Frozen protection)");
            Cape14.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape14.RequiredItems.Add("WolfPelt", 8);
            Cape14.RequiredItems.Add("Silver", 4);
            Cape14.RequiredItems.Add("WolfFang", 2);
            Cape14.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape14.RequiredUpgradeItems.Add("Silver", 2);
            Cape14.RequiredUpgradeItems.Add("WolfFang", 1);

            var Cape15 = new ItemManager.Item("clanpack", "CapeYellow", "assets");
            Cape15.Name.English("Cape Yellow");
            Cape15.Description.English("A Ravens Guild Cape.(Stealth)");
            Cape15.Crafting.Add(ItemManager.CraftingTable.Workbench, 1);
            Cape15.RequiredItems.Add("DeerHide", 8);
            Cape15.RequiredItems.Add("BoneFragments", 5);
            Cape15.RequiredItems.Add("LeatherScraps", 4);
            Cape15.RequiredUpgradeItems.Add("DeerHide", 2);
            Cape15.RequiredUpgradeItems.Add("BoneFragments", 2);
            Cape15.RequiredUpgradeItems.Add("LeatherScraps", 2);

            var Cape16 = new ItemManager.Item("clanpack", "CapeYellowIce", "assets");
            Cape16.Name.English("Cape Yellow Ice");
            Cape16.Description.English("A Ravens Guild Cape.(Stealth and Frozen protection)");
            Cape16.Crafting.Add(ItemManager.CraftingTable.Forge, 2);
            Cape16.RequiredItems.Add("WolfPelt", 8);
            Cape16.RequiredItems.Add("Silver", 4);
            Cape16.RequiredItems.Add("WolfFang", 2);
            Cape16.RequiredUpgradeItems.Add("WolfPelt", 2);
            Cape16.RequiredUpgradeItems.Add("Silver", 2);
            Cape16.RequiredUpgradeItems.Add("WolfFang", 1);


            // The watcher starts only after the lock entry is bound, so any reload it triggers has
            // that entry to update.
            SetupWatcher();

            // This applies every Harmony patch class in this assembly through the instance created
            // with ModGUID.
            _harmony.PatchAll();
        }

        /// <summary>
        /// Writes the current config values to disk when Unity destroys the plugin object.
        /// </summary>
        private void OnDestroy()
        {
            Config.Save();
        }

        /// <summary>
        /// Watches the BepInEx config folder for this plugin's file name, so edits made while the
        /// game runs reach ReadConfigValues.
        /// </summary>
        private void SetupWatcher()
        {
            FileSystemWatcher watcher = new FileSystemWatcher(BepInEx.Paths.ConfigPath, ConfigFileName);
            watcher.Changed += ReadConfigValues;
            watcher.Created += ReadConfigValues;
            watcher.Renamed += ReadConfigValues;
            // Subdirectories are included, so a file with the same name inside a subfolder also
            // raises events. ReadConfigValues then checks only the top-level path.
            watcher.IncludeSubdirectories = true;
            // This marshals the watcher's events onto Unity's main thread through BepInEx's
            // ThreadingHelper, instead of a thread-pool thread, so Config.Reload runs on the main
            // thread.
            watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// This handles Changed, Created and Renamed events. The event arguments are ignored and
        /// the whole file is reloaded each time, so a single save that raises several events
        /// reloads several times.
        /// </summary>
        private void ReadConfigValues(object sender, FileSystemEventArgs e)
        {
            // If no file exists at the top-level path, for example after it was renamed to another
            // name, nothing is reloaded and the current values stay as they are.
            if (!File.Exists(ConfigFileFullPath)) return;
            try
            {
                GPLogger.LogDebug("ReadConfigValues called");
                Config.Reload();
            }
            catch
            {
                // Any exception from the reload is caught and only logged, so the handler never
                // throws back into the watcher's event dispatch.
                GPLogger.LogError($"There was an issue loading your {ConfigFileName}");
                GPLogger.LogError("Please check your config entries for spelling and format!");
            }
        }
        /// <summary>
        /// Binds a setting in this plugin's config file and registers it with ConfigSync in one
        /// step. synchronizedSetting decides whether ServerSync syncs the entry, and the
        /// description is tagged to say which.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description,
            bool synchronizedSetting = true)
        {
            // AcceptableValues and Tags are carried over, so range limits and attribute tags still
            // apply. For example, the description "Speed" with synchronizedSetting false becomes
            // "Speed [Not Synced with Server]".
            ConfigDescription extendedDescription =
                new(
                    description.Description +
                    (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                    description.AcceptableValues, description.Tags);
            // If the file already holds a value for this group and name, Bind returns an entry
            // with that value. The default passed in applies only when the file has no value.
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

            // This wraps the entry so ServerSync can send and receive it. The flag set on the next
            // line lets an entry be registered while its value stays local.
            SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

            return configEntry;
        }

        /// <summary>
        /// A shorter overload that wraps a plain string in a ConfigDescription with no acceptable
        /// values and no tags.
        /// </summary>
        private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true) => config(group, name, value, new ConfigDescription(description), synchronizedSetting);
        /// <summary>
        /// null! silences the nullable warning. The field holds a real entry only after the first
        /// line of Awake assigns it.
        /// </summary>
        private static ConfigEntry<bool> _serverConfigLocked = null!;
        
        /// <summary>
        /// ConfigurationManager reads the Browsable field from an instance of this class placed in
        /// an entry's tags. A value of false hides that entry from its settings window.
        /// </summary>
        class ConfigurationManagerAttributes
        {
            public bool? Browsable = false;
        }
    }
}
