/*
 * Adds build pieces from embedded asset bundles. A BuildPiece loads its prefab through
 * PrefabManager, so ZNetScene gets it, and names it with "$piece_" keys for LocalizeKey. When
 * ObjectDB wakes, a postfix resolves each piece's costs and appends the piece to the hammer's
 * piece table.
 */
using System.Collections.Generic;
using HarmonyLib;
using ItemManager;
using UnityEngine;

namespace PieceManager
{
    public class BuildPiece
    {
        private static readonly List<BuildPiece> registeredPieces = new();

        public readonly GameObject Prefab;
        public readonly LocalizeKey Name;
        public readonly LocalizeKey Description;
        public readonly RequiredResourceList RequiredItems = new();

        public BuildPiece(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            Prefab = PrefabManager.RegisterPrefab(assetBundleFileName, prefabName, folderName);
            // The prefab must carry a Piece component, or the name assignment below throws.
            Piece piece = Prefab.GetComponent<Piece>();
            string key = "$piece_" + prefabName.ToLower();
            Name = new LocalizeKey(piece.m_name = key);
            Description = new LocalizeKey(piece.m_description = key + "_description");
            registeredPieces.Add(this);
        }

        // The pieces are placed with the hammer, so they join the build table of its item.
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        private static class AddToHammer
        {
            private static void Postfix(ObjectDB __instance)
            {
                // ObjectDB must hold a "Hammer" item whose m_buildPieces is set, or this throws
                // before any piece is added.
                PieceTable hammer = __instance.GetItemPrefab("Hammer")!.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces!;
                foreach (BuildPiece piece in registeredPieces)
                {
                    // No per-level list is passed, so every requirement has 0 per level.
                    piece.Prefab.GetComponent<Piece>().m_resources = piece.RequiredItems.Resolve(__instance);
                    hammer.m_pieces.Add(piece.Prefab);
                }
            }
        }
    }
}
