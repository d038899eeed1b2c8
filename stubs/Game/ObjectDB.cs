// Stand-in for the game's ObjectDB (global namespace): the item prefab and status-effect
// database, found by prefab name and by status-effect name hash.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    // Takes in the other database's items and status effects that this one lacks.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        foreach (GameObject item in other.m_items)
        {
            if (GetItemPrefab(item.name) == null)
            {
                m_items.Add(item);
            }
        }

        foreach (StatusEffect se in other.m_StatusEffects)
        {
            if (GetStatusEffect(se.NameHash()) == null)
            {
                m_StatusEffects.Add(se);
            }
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject item in m_items)
        {
            if (item != null && item.name == name)
            {
                return item;
            }
        }
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
        {
            if (se != null && se.NameHash() == nameHash)
            {
                return se;
            }
        }
        return null;
    }
}
