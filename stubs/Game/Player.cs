// Stand-in for the game's Player class (global namespace): the local player's stomach (foods,
// their decay and the stats they give), eating and consuming items, and the spawn hook. Only
// what src/ calls, plus the max stamina/eitr, name, id and model fields the host sets or prints.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Character
{
    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;

        // A food may be eaten again (or replaced) once half its burn time has passed.
        public bool CanEatAgain()
        {
            return m_time < m_item.m_shared.m_foodBurnTime / 2f;
        }
    }

    public const int MaxFoods = 3;

    public static Player m_localPlayer;

    public List<Food> m_foods = new List<Food>();
    public float m_foodUpdateTimer;
    public float m_foodRegenTimer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    public float m_baseHP = 25f;
    public float m_baseStamina = 75f;
    public float m_maxCarryWeight = 300f;
    public float m_staminaRegen = 6f;
    public float m_eiterRegen = 2f;

    // Maximum stamina and eitr, set by UpdateFood from the food totals.
    public float m_maxStamina = 75f;
    public float m_maxEitr;

    // Host hooks: who this player is.
    public string m_playerName = "Player";
    public long m_playerID;
    public int m_modelIndex;

    // The game's per-frame work for the player: the stomach, then the status effects.
    public void Update()
    {
        UpdateFood(Time.deltaTime, false);
        GetSEMan().Update(Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_localPlayer = this;
    }

    public List<Food> GetFoods()
    {
        return m_foods;
    }

    public float GetBaseFoodHP()
    {
        return m_baseHP;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    // Host hook: names the player.
    public void SetPlayerName(string name)
    {
        m_playerName = name;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public int GetPlayerModel()
    {
        return m_modelIndex;
    }

    public float GetMaxStamina()
    {
        return m_maxStamina;
    }

    public float GetMaxEitr()
    {
        return m_maxEitr;
    }

    // The factor the status effects put on food regen (what UpdateFood heals with).
    public float HealthRegenMultiplier()
    {
        float mul = 1f;
        GetSEMan().ModifyHealthRegen(ref mul);
        return mul;
    }

    // Carry limit: the base plus what active status effects add.
    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        GetSEMan().ModifyMaxCarryWeight(ref limit);
        return limit;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanEat(ItemDrop.ItemData item, bool showMessages)
    {
        foreach (Food food in m_foods)
        {
            if (food.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                if (food.CanEatAgain())
                {
                    return true;
                }

                if (showMessages)
                {
                    Message(MessageHud.MessageType.Center, "You are not hungry for more " + item.m_shared.m_name + " yet");
                }
                return false;
            }
        }

        foreach (Food food in m_foods)
        {
            if (food.CanEatAgain())
            {
                return true;
            }
        }

        if (m_foods.Count >= MaxFoods)
        {
            if (showMessages)
            {
                Message(MessageHud.MessageType.Center, "You are too full to eat");
            }
            return false;
        }

        return true;
    }

    // Eats a food: the same food is refreshed, otherwise a free slot (or a half-gone food's slot)
    // takes it. Stats are recomputed at once.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item, false))
        {
            return false;
        }

        Food entry = m_foods.Find(f => f.m_item.m_shared.m_name == item.m_shared.m_name);
        if (entry == null)
        {
            if (m_foods.Count >= MaxFoods)
            {
                m_foods.Remove(m_foods.Find(f => f.CanEatAgain()));
            }

            entry = new Food();
            m_foods.Add(entry);
        }

        entry.m_name = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name;
        entry.m_item = item;
        entry.m_time = item.m_shared.m_foodBurnTime;
        entry.m_health = item.m_shared.m_food;
        entry.m_stamina = item.m_shared.m_foodStamina;
        entry.m_eitr = item.m_shared.m_foodEitr;

        UpdateFood(0f, true);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    // Every whole second each food burns down by a second and its stats follow the share of the
    // burn time left; spent foods go. The maximum stats are then recomputed (at once when forced).
    // Every 10 s the foods' regen heals the player, scaled by the status effects.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(float dt, bool forceUpdate)
    {
        m_foodUpdateTimer += dt;
        bool stepped = false;
        while (m_foodUpdateTimer >= 1f)
        {
            m_foodUpdateTimer -= 1f;
            stepped = true;
            for (int i = m_foods.Count - 1; i >= 0; i--)
            {
                Food food = m_foods[i];
                food.m_time -= 1f;
                if (food.m_time <= 0f)
                {
                    m_foods.RemoveAt(i);
                    continue;
                }

                ItemDrop.ItemData.SharedData shared = food.m_item.m_shared;
                float share = shared.m_foodBurnTime > 0f ? Mathf.Clamp01(food.m_time / shared.m_foodBurnTime) : 1f;
                food.m_health = shared.m_food * share;
                food.m_stamina = shared.m_foodStamina * share;
                food.m_eitr = shared.m_foodEitr * share;
            }
        }

        if (stepped || forceUpdate)
        {
            GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            SetMaxHealth(hp);
            m_maxStamina = stamina;
            m_maxEitr = eitr;
        }

        if (forceUpdate)
        {
            return;
        }

        m_foodRegenTimer += dt;
        if (m_foodRegenTimer >= 10f)
        {
            m_foodRegenTimer = 0f;
            float regen = 0f;
            foreach (Food food in m_foods)
            {
                regen += food.m_item.m_shared.m_foodRegen;
            }

            if (regen > 0f)
            {
                float mul = 1f;
                GetSEMan().ModifyHealthRegen(ref mul);
                Heal(regen * mul, true);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanConsumeItem(ItemDrop.ItemData item, bool checkWorldLevel)
    {
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
        {
            return false;
        }

        if (checkWorldLevel && item.m_worldLevel > Game.m_worldLevel)
        {
            Message(MessageHud.MessageType.Center, "This item is from a harder world");
            return false;
        }

        if (IsFood(item))
        {
            return CanEat(item, true);
        }

        // A drink whose effect is still running cannot be drunk again until it wears off.
        StatusEffect effect = item.m_shared.m_consumeStatusEffect;
        if (effect != null && GetSEMan().HaveStatusEffect(effect.NameHash()))
        {
            Message(MessageHud.MessageType.Center, "You cannot consume this yet");
            return false;
        }

        return true;
    }

    // Uses one item as the player does: food is eaten, and the item's consume effect is applied.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (!CanConsumeItem(item, checkWorldLevel))
        {
            return false;
        }

        if (IsFood(item) && !EatFood(item))
        {
            return false;
        }

        if (item.m_shared.m_consumeStatusEffect != null)
        {
            GetSEMan().AddStatusEffect(item.m_shared.m_consumeStatusEffect.NameHash(), true);
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveOneFood()
    {
        if (m_foods.Count == 0)
        {
            return false;
        }

        m_foods.RemoveAt(0);
        UpdateFood(0f, true);
        return true;
    }

    public static bool IsFood(ItemDrop.ItemData item)
    {
        return item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f;
    }
}
