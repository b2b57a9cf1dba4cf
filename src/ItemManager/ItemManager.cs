/*
 * Adds items loaded from asset bundles embedded in the assembly to the game. Constructing an Item
 * loads its prefab through PrefabManager, sets its name and description to localization keys
 * derived from the prefab name, and records it in a static list. The caller then fills in its
 * crafting stations and resources. Harmony postfixes do the rest as the game starts:
 * ZNetScene.Awake gets every registered prefab, ObjectDB.Awake gets every item and one recipe per
 * station, and Localization.SetupLanguage gets the English words. Items must be built and filled
 * in before ObjectDB wakes, because these lists are read only in the postfixes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    public enum CraftingTable
    {
        Workbench,
        Forge
    }

    public class Item
    {
        private static readonly List<Item> registeredItems = new();

        public readonly GameObject Prefab;
        public readonly LocalizeKey Name;
        public readonly LocalizeKey Description;
        public readonly CraftingStationList Crafting = new();
        public readonly RequiredResourceList RequiredItems = new();
        public readonly RequiredResourceList RequiredUpgradeItems = new();

        public Item(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            // The prefab must carry an ItemDrop, or the next line throws.
            Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName, folderName);
            ItemDrop.ItemData.SharedData shared = Prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // For prefabName "IronSword" the keys are "$item_ironsword" and
            // "$item_ironsword_description". The prefab keeps the "$" form, while LocalizeKey
            // stores them without it.
            string key = "$item_" + prefabName.ToLower();
            Name = new LocalizeKey(shared.m_name = key);
            Description = new LocalizeKey(shared.m_description = key + "_description");
            registeredItems.Add(this);
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        private static class AddToObjectDB
        {
            private static void Postfix(ObjectDB __instance)
            {
                // All prefabs go in before any recipe is built, so one registered item can require
                // another whatever their order.
                foreach (Item item in registeredItems) __instance.m_items.Add(item.Prefab);
                foreach (Item item in registeredItems)
                {
                    // An item with no station gets no recipe. Each entry, duplicates included,
                    // adds its own recipe with its own resolved resource array.
                    foreach ((CraftingTable table, int level) in item.Crafting.Stations)
                    {
                        // Any table other than Forge means the workbench.
                        string station = table == CraftingTable.Forge ? "forge" : "piece_workbench";
                        // GetPrefab gives null when the scene lacks the station, and GetComponent
                        // then throws. ZNetScene.instance must already be set, so the scene has to
                        // wake before ObjectDB.
                        __instance.m_recipes.Add(new Recipe
                        {
                            m_item = item.Prefab.GetComponent<ItemDrop>(),
                            m_craftingStation = ZNetScene.instance.GetPrefab(station)!.GetComponent<CraftingStation>(),
                            m_minStationLevel = level,
                            m_resources = item.RequiredItems.Resolve(__instance, item.RequiredUpgradeItems)
                        });
                    }
                }
            }
        }
    }

    public class CraftingStationList
    {
        /// <summary>
        /// Level becomes the recipe's minimum station level.
        /// </summary>
        internal readonly List<(CraftingTable Table, int Level)> Stations = new();

        public void Add(CraftingTable table, int level) => Stations.Add((table, level));
    }

    public class RequiredResourceList
    {
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("ItemManager");
        /// <summary>
        /// A name may appear twice, but Resolve takes the amount and recover flag of the first
        /// entry.
        /// </summary>
        private readonly List<(string ItemName, int Amount, bool Recover)> _requirements = new();

        public void Add(string itemName, int amount, bool recover = true) => _requirements.Add((itemName, amount, recover));

        // One requirement per item name, carrying its amount here and its amount per quality level in
        // perLevel; a name that ObjectDB lacks is left out.
        internal Piece.Requirement[] Resolve(ObjectDB objectDB, RequiredResourceList? perLevel = null)
        {
            List<Piece.Requirement> resolved = new();
            IEnumerable<string> names = _requirements.Select(r => r.ItemName);
            // Union covers names in either list, keeping first-seen order and dropping repeats. A
            // name only in perLevel gets amount 0 and recover false, which are the defaults Find
            // returns for a missing tuple. A name missing from perLevel gets 0 per level. Example:
            // Iron 10 here, and Iron 5 and Silver 2 in perLevel, give Iron 10 (+5) and Silver 0
            // (+2).
            foreach (string name in names.Union(perLevel?._requirements.Select(r => r.ItemName) ?? []))
            {
                // Requirement names must match the prefab names in ObjectDB.m_items.
                GameObject? item = objectDB.GetItemPrefab(name);
                if (item == null)
                {
                    Log.LogWarning($"The required item '{name}' does not exist in ObjectDB and is left out.");
                    continue;
                }
                (_, int amount, bool recover) = _requirements.Find(r => r.ItemName == name);
                resolved.Add(new Piece.Requirement
                {
                    m_resItem = item.GetComponent<ItemDrop>(),
                    m_amount = amount,
                    m_amountPerLevel = perLevel?._requirements.Find(r => r.ItemName == name).Amount ?? 0,
                    m_recover = recover
                });
            }
            return resolved.ToArray();
        }
    }

    public class LocalizeKey
    {
        /// <summary>
        /// Every key ever created, including those never given English text.
        /// </summary>
        private static readonly List<LocalizeKey> keys = new();

        public readonly string Key;
        private string? _english;

        public LocalizeKey(string key)
        {
            // All leading "$" characters are removed, so words are added under the bare key.
            Key = key.TrimStart('$');
            keys.Add(this);
        }

        /// <summary>
        /// Returns the same key, so the call can be chained.
        /// </summary>
        public LocalizeKey English(string text)
        {
            _english = text;
            return this;
        }

        [HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
        private static class AddWords
        {
            private static void Postfix(Localization __instance)
            {
                // Keys without English text are skipped, so their "$" tokens stay as they are. The
                // postfix runs after every SetupLanguage call, so the words are added again for
                // each language set up.
                foreach (LocalizeKey key in keys.Where(key => key._english != null)) __instance.AddWord(key.Key, key._english!);
            }
        }
    }

    internal static class PrefabManager
    {
        /// <summary>
        /// Keyed by the resource suffix, so a bundle shared by several items or pieces is loaded
        /// once.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> bundles = new();
        /// <summary>
        /// Prefabs of every Item and BuildPiece, in registration order.
        /// </summary>
        private static readonly List<GameObject> prefabs = new();

        // Each bundle is embedded in this assembly under its folder and read once.
        internal static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, string folderName)
        {
            // For folder "assets" and file "guildpack" this is ".assets.guildpack". Embedded
            // resource names carry a prefix before the folder, so only the end is matched.
            string resource = $".{folderName}.{assetBundleFileName}";
            if (!bundles.TryGetValue(resource, out AssetBundle? bundle))
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Single throws when no resource, or more than one, ends with this suffix.
                string fullName = assembly.GetManifestResourceNames().Single(name => name.EndsWith(resource));
                bundles[resource] = bundle = AssetBundle.LoadFromStream(assembly.GetManifestResourceStream(fullName)!);
            }
            // An unknown prefab name gives null here, and the caller's GetComponent then throws.
            GameObject prefab = bundle.LoadAsset<GameObject>(prefabName)!;
            prefabs.Add(prefab);
            return prefab;
        }

        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
        private static class AddToZNetScene
        {
            private static void Postfix(ZNetScene __instance) => __instance.m_prefabs.AddRange(prefabs);
        }
    }
}
