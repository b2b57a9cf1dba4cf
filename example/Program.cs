/*
 * Runs GuildPack outside the game and prints what a player would see. It loads the plug-in with
 * its settings folder from the first argument. It then builds a scene holding the material items,
 * a hammer and the two crafting stations. Finally it lists the hammer's build pieces, the recipes
 * and any added item that has no recipe. The plug-in is loaded first, so whatever its Awake
 * registers is in place when ZNetScene and ObjectDB wake. A second argument of "server" then
 * listens on a port, any other second argument connects to a host and port, and the program runs
 * until its input ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using GuildPack;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GuildPackExample
{
    /// <summary>
    /// Starts GuildPack as BepInEx and the game do, and prints what a player would see.
    /// </summary>
    public static class Program
    {
        public static readonly string[] Materials =
            { "Bronze", "Iron", "DeerHide", "Silver", "FineWood", "LeatherScraps", "BoneFragments", "WolfPelt", "WolfFang" };

        public static void Main(string[] args)
        {
            // args[0] is required; with no arguments this throws.
            GameObject plugin = LoadPlugin(args[0]);
            Print(StartGame(Materials));
            // Subscribed after the scene is built, so the values bound at start-up are not
            // printed; only later changes are.
            plugin.GetComponent<GuildPackPlugin>().Config.SettingChanged += (_, e) =>
                Console.WriteLine($"Setting changed: {e.ChangedSetting.Definition.Key} = {e.ChangedSetting.BoxedValue}");
            // "server" must be followed by a port that parses as an int, or int.Parse throws.
            if (args.Length > 1 && args[1] == "server")
            {
                ZNet.StartServer(int.Parse(args[2]));
                Console.WriteLine($"Listening on port {args[2]}");
            }
            else if (args.Length > 1)
            {
                // Any other second argument means a client: args[2] is the host and args[3] the
                // port.
                ZNet.Connect(args[2], int.Parse(args[3]));
                Console.WriteLine($"Connected to {args[2]}:{args[3]}");
            }
            // ReadLine returns null only at the end of input, so this keeps the program and its
            // connection alive until then.
            while (Console.ReadLine() != null)
            {
            }
            // The null-conditional call skips the shutdown when ZNet.instance is null.
            ZNet.instance?.Shutdown();
            Object.Destroy(plugin);
        }

        // As BepInEx: the plug-in's component runs its Awake as soon as it is added.
        public static GameObject LoadPlugin(string configFolder)
        {
            // CreateDirectory also makes a missing folder. The path must be set before the
            // component is added, since the plug-in's base constructor builds its .cfg path from
            // it.
            Paths.ConfigPath = Directory.CreateDirectory(configFolder).FullName;
            GameObject plugin = new("BepInEx_Manager");
            plugin.AddComponent<GuildPackPlugin>();
            return plugin;
        }

        // As the game: its prefabs reach ZNetScene and ObjectDB before their Awake runs.
        public static ObjectDB StartGame(IEnumerable<string> materials)
        {
            GameObject Prefab<T>(string name) where T : MonoBehaviour
            {
                GameObject prefab = new(name);
                prefab.AddComponent<T>();
                return prefab;
            }

            List<GameObject> items = materials.Select(Prefab<ItemDrop>).ToList();
            GameObject hammer = Prefab<ItemDrop>("Hammer");
            // An empty table is needed: BuildPiece's ObjectDB patch takes the hammer's
            // m_buildPieces without a null check and adds to it.
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = new PieceTable();
            items.Add(hammer);
            GameObject scene = new("_GameMain");
            // An inactive object holds back its components' Awake until SetActive(true), so both
            // prefab lists are full before the Awake postfixes run. The components then wake in
            // the order added, ZNetScene first, so ZNetScene.instance is set when Item's recipe
            // postfix looks up the stations.
            scene.SetActive(false);
            // The stations are scene prefabs only, not items, and their names are the ones Item
            // maps CraftingTable values to.
            scene.AddComponent<ZNetScene>().m_prefabs.AddRange(items.Append(Prefab<CraftingStation>("piece_workbench")).Append(Prefab<CraftingStation>("forge")));
            scene.AddComponent<ObjectDB>().m_items.AddRange(items);
            scene.SetActive(true);
            // The patched SetupLanguage adds the English words given to LocalizeKey objects.
            Localization.instance.SetupLanguage("English");
            return scene.GetComponent<ObjectDB>();
        }

        private static void Print(ObjectDB objectDB)
        {
            Localization localization = Localization.instance;
            Console.WriteLine("Hammer pieces:");
            foreach (GameObject prefab in objectDB.GetItemPrefab("Hammer")!.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces!.m_pieces)
            {
                Piece piece = prefab.GetComponent<Piece>();
                // A requirement whose m_recover is false is shown as not refunded.
                IEnumerable<string> costs = piece.m_resources.Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount}{(r.m_recover ? "" : " (not refunded)")}");
                Console.WriteLine($"  {localization.Localize(piece.m_name)}: {localization.Localize(piece.m_description)} Costs {string.Join(", ", costs)}");
            }
            Console.WriteLine("Recipes:");
            foreach (Recipe recipe in objectDB.m_recipes)
            {
                IEnumerable<string> costs = recipe.m_resources.Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount} (+{r.m_amountPerLevel} a quality level)");
                Console.WriteLine($"  {localization.Localize(recipe.m_item.m_itemData.m_shared.m_name)} at {recipe.m_craftingStation!.gameObject.name} level {recipe.m_minStationLevel}: {string.Join(", ", costs)}");
            }
            Console.WriteLine("Items with no recipe:");
            // What is left are the items the plug-in added without any crafting station.
            foreach (GameObject item in objectDB.m_items.Where(i => i.name != "Hammer" && !Materials.Contains(i.name) && objectDB.m_recipes.All(r => r.m_item.gameObject != i)))
            {
                Console.WriteLine($"  {localization.Localize(item.GetComponent<ItemDrop>().m_itemData.m_shared.m_name)}");
            }
        }
    }
}
