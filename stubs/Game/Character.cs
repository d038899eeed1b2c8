// Stand-in for the game's Character class (global namespace): the living creature that owns a
// status-effect manager, health and messages. Only what src/ calls, plus the health fields the
// host prints.
using UnityEngine;

public class Character : MonoBehaviour
{
    // Current and maximum health; Player.UpdateFood sets the maximum from its food totals.
    public float m_health = 25f;
    public float m_maxHealth = 25f;

    // Host hook: half the character's width, used to size effects.
    public float m_radius = 0.5f;

    public SEMan m_seman;

    public void Awake()
    {
        m_seman = new SEMan(this);
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    // Shows a message: the text is localized and kept in MessageHud.Shown for the host to print.
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        MessageHud.Show(type, msg);
    }

    // Raises health by hp, never above the maximum.
    public void Heal(float hp, bool showText = true)
    {
        m_health = Mathf.Min(m_health + Mathf.Max(0f, hp), m_maxHealth);
    }

    public bool IsDead()
    {
        return m_health <= 0f;
    }

    public float GetMaxHealth()
    {
        return m_maxHealth;
    }

    public float GetHealth()
    {
        return m_health;
    }

    // Sets the maximum health and cuts the current health down to it.
    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        m_health = Mathf.Min(m_health, m_maxHealth);
    }

    // The middle of the body, one unit above the feet.
    public Vector3 GetCenterPoint()
    {
        Vector3 p = transform.position;
        return new Vector3(p.x, p.y + 1f, p.z);
    }

    public float GetRadius()
    {
        return m_radius;
    }

    // The character's network id: this process's objects carry user id 0 and their instance id.
    public ZDOID GetZDOID()
    {
        return new ZDOID(0L, (uint)GetInstanceID());
    }
}
