// Stand-in for the game's ItemDrop component (global namespace): an item prefab's data, with the
// nested ItemData and SharedData that describe foods, drinks and their consume effects. Only the
// members src/ reads, plus m_stack.
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Consumable,
            Trophy,
            Misc
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_worldLevel;
        public int m_stack = 1;

        public Sprite GetIcon()
        {
            return m_shared.m_icons != null && m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        }
    }

    public ItemData m_itemData = new ItemData();
}
