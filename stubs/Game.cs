// Stand-in for the game's own types, which can't run here: data holders with only the members that
// GuildPack and its example use, and no rules beyond looking prefabs up by name.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem = null!;
        public int m_amount;
        public int m_amountPerLevel;
        public bool m_recover;
    }
}

public class PieceTable
{
    public List<GameObject> m_pieces = new();
}

public class CraftingStation : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public PieceTable? m_buildPieces;
        }
    }
}

public class Recipe
{
    public ItemDrop m_item = null!;
    public int m_amount = 1;
    public CraftingStation? m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance = null!;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    public void Awake() => instance = this;

    public GameObject? GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance = null!;
    public List<GameObject> m_prefabs = new();

    public void Awake() => instance = this;

    public GameObject? GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

public class Localization
{
    private readonly Dictionary<string, string> _words = new();

    public static Localization instance { get; } = new();

    public void SetupLanguage(string language) => _words.Clear();

    public void AddWord(string key, string value) => _words[key] = value;

    // Replaces each $key token that has a word; others are left as they are.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", match => _words.GetValueOrDefault(match.Groups[1].Value, match.Value));
}
