// Stand-in for the game's status effects (global namespace): StatusEffect, its stat-changing
// SE_Stats, Pukeberries' SE_Puke, the per-character manager SEMan and the EffectList of visual prefabs. Effects are
// identified by NameHash(), a stable hash of the object's name.
using System.Collections.Generic;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public string m_startMessage = "";
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    // Seconds the effect lasts; 0 means it never runs out.
    public float m_ttl;
    public Sprite m_icon;
    public EffectList m_startEffects = new EffectList();
    // A fixed variant for the start effects; below 0 the character's model picks it.
    public int m_hitVariant = -1;

    // Seconds since the effect started.
    public float m_time;

    // FNV-1a over the name's characters: the same name gives the same hash in every run.
    public int NameHash()
    {
        uint hash = 2166136261;
        foreach (char c in name)
        {
            hash ^= c;
            hash *= 16777619;
        }
        return (int)hash;
    }

    public float GetDuration()
    {
        return m_time;
    }

    public float GetRemaningTime()
    {
        return m_ttl - m_time;
    }

    public bool IsDone()
    {
        return m_ttl > 0f && m_time >= m_ttl;
    }

    public void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public void ResetTime()
    {
        m_time = 0f;
    }

    // Called once when the effect starts on a character.
    public virtual void Setup(Character character)
    {
    }
}

// A status effect that changes the character's stats. Multipliers start at 1, additions and
// modifiers at 0 (the damage modifier is a multiplier, so it starts at 1), skills at None.
public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;

    public float m_healthOverTime;
    public float m_healthUpFront;
    public float m_staminaOverTime;
    public float m_staminaUpFront;
    public float m_eitrOverTime;
    public float m_eitrUpFront;

    public Skills.SkillType m_skillLevel = Skills.SkillType.None;
    public float m_skillLevelModifier;
    public Skills.SkillType m_skillLevel2 = Skills.SkillType.None;
    public float m_skillLevelModifier2;

    public Skills.SkillType m_modifyAttackSkill = Skills.SkillType.None;
    public float m_damageModifier = 1f;

    public float m_speedModifier;
    public float m_swimSpeedModifier;
    public float m_swimStaminaUseModifier;
    public float m_runStaminaDrainModifier;
    public float m_runStaminaUseModifier;
    public float m_jumpStaminaUseModifier;
    public float m_staggerModifier;
    public float m_blockStaminaUseModifier;
    public float m_addMaxCarryWeight;
    public float m_addArmor;
    public float m_armorMultiplier = 1f;
}

// Pukeberries' effect: when it starts on a player, the player throws up (Player.RemoveOneFood).
public class SE_Puke : SE_Stats
{
    public override void Setup(Character character)
    {
        (character as Player)?.RemoveOneFood();
    }
}

// The status effects attached to one character. Effects are added by name hash from the ObjectDB
// templates; each character gets its own copy, the template itself is never attached.
public class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character)
    {
        m_character = character;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect existing = GetStatusEffect(nameHash);
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
            }
            return existing;
        }

        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (template == null)
        {
            return null;
        }

        // The copy keeps the template's name, so it keeps its name hash.
        StatusEffect se = Object.Instantiate(template);
        se.name = template.name;
        se.ResetTime();
        m_statusEffects.Add(se);
        se.Setup(m_character);
        if (!string.IsNullOrEmpty(se.m_startMessage))
        {
            m_character.Message(se.m_startMessageType, se.m_startMessage);
        }
        return se;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se == null)
        {
            return false;
        }

        m_statusEffects.Remove(se);
        return true;
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se.NameHash() == nameHash)
            {
                return se;
            }
        }
        return null;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    // Ticks every effect and drops the ones that have run out.
    public void Update(float dt)
    {
        for (int i = m_statusEffects.Count - 1; i >= 0; i--)
        {
            StatusEffect se = m_statusEffects[i];
            se.UpdateStatusEffect(dt);
            if (se.IsDone())
            {
                m_statusEffects.RemoveAt(i);
            }
        }
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se is SE_Stats stats)
            {
                regenMultiplier *= stats.m_healthRegenMultiplier;
            }
        }
    }

    public void ModifyMaxCarryWeight(ref float limit)
    {
        foreach (StatusEffect se in m_statusEffects)
        {
            if (se is SE_Stats stats)
            {
                limit += stats.m_addMaxCarryWeight;
            }
        }
    }
}

// Visual effects spawned together, e.g. when a status effect starts.
public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    // Instantiates every enabled prefab at the given place, under parent, and returns the instances.
    public GameObject[] Create(Vector3 basePos, Quaternion rot, Transform parent = null, float scale = 1f, int variant = -1, ZDOID? parentZDO = null)
    {
        List<GameObject> instances = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (!effect.m_enabled || effect.m_prefab == null)
            {
                continue;
            }

            GameObject go = Object.Instantiate(effect.m_prefab, parent);
            go.transform.position = basePos;
            go.transform.rotation = rot;
            instances.Add(go);
        }
        return instances.ToArray();
    }
}
