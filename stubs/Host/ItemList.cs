/*
 * The host's item list: builds the game's item prefabs (ItemDrop with its shared data, consume
 * status effects and their start effects) from items.json beside the host. Stand-in only.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Host
{
    public static class ItemList
    {
        /// <summary>
        /// The game ships its item prefabs ready-made, but here each is built from one JSON entry:
        /// a blank 32×32 icon, and any effect key other than name and class is set by reflection as
        /// a float field of SE_Stats.
        /// </summary>
        public static void Fill(ObjectDB db, string path)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            foreach (JsonElement e in doc.RootElement.EnumerateArray())
            {
                var prefab = new GameObject(e.GetProperty("prefab").GetString());
                var shared = new ItemDrop.ItemData.SharedData
                {
                    m_name = e.GetProperty("name").GetString(),
                    m_food = Get(e, "food"),
                    m_foodStamina = Get(e, "stamina"),
                    m_foodEitr = Get(e, "eitr"),
                    m_foodRegen = Get(e, "regen"),
                    m_foodBurnTime = Get(e, "burn"),
                    m_itemType = e.TryGetProperty("type", out JsonElement type)
                        ? (ItemDrop.ItemData.ItemType)System.Enum.Parse(typeof(ItemDrop.ItemData.ItemType), type.GetString())
                        : ItemDrop.ItemData.ItemType.Consumable,
                    m_icons = new[] { Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f) },
                };
                shared.m_icons[0].name = prefab.name + "_icon";
                Localization.instance.AddWord(shared.m_name.TrimStart('$'), e.GetProperty("display").GetString());
                if (e.TryGetProperty("effect", out JsonElement effect))
                {
                    SE_Stats se = effect.TryGetProperty("class", out JsonElement cls) && cls.GetString() == nameof(SE_Puke)
                        ? ScriptableObject.CreateInstance<SE_Puke>() : ScriptableObject.CreateInstance<SE_Stats>();
                    foreach (JsonProperty p in effect.EnumerateObject())
                    {
                        if (p.Name == "name") se.name = p.Value.GetString();
                        else if (p.Name != "class") typeof(SE_Stats).GetField(p.Name).SetValue(se, p.Value.GetSingle());
                    }
                    se.m_name = shared.m_name;
                    se.m_startEffects = new EffectList();
                    if (e.TryGetProperty("startEffects", out JsonElement vfx))
                    {
                        var list = new List<EffectList.EffectData>();
                        foreach (JsonElement v in vfx.EnumerateArray())
                        {
                            var go = new GameObject(v.GetString());
                            go.AddComponent<ZNetView>();
                            list.Add(new EffectList.EffectData { m_prefab = go, m_enabled = true });
                        }
                        se.m_startEffects.m_effectPrefabs = list.ToArray();
                    }
                    shared.m_consumeStatusEffect = se;
                    db.m_StatusEffects.Add(se);
                }
                var drop = prefab.AddComponent<ItemDrop>();
                drop.m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = prefab, m_stack = 1 };
                db.m_items.Add(prefab);
            }
        }

        /// <summary>The inventory's copy of an item: its own ItemData over the prefab's shared data.</summary>
        public static ItemDrop.ItemData NewItem(GameObject prefab)
        {
            ItemDrop.ItemData template = prefab.GetComponent<ItemDrop>().m_itemData;
            return new ItemDrop.ItemData { m_shared = template.m_shared, m_dropPrefab = prefab, m_stack = 1 };
        }

        private static float Get(JsonElement e, string name) =>
            e.TryGetProperty(name, out JsonElement v) ? v.GetSingle() : 0f;
    }
}
