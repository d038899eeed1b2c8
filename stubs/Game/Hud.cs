// Stand-in for the game's Hud (global namespace): the food slots (icon, time label, health-bar
// segment), the health bar and the status-effect icons. No renderer: what is drawn stays in the
// Images, labels and active flags, and the host hook Describe() prints it.
//
// Layout built by Awake: every food slot is its own wrapper ("food0", "food1", ... spaced -38 px
// by anchoredPosition) holding the icon ("foodicon", Image) with its time label ("time",
// TMP_Text) as a child; the food bars ("bar", Image) are segments along the health bar
// (m_foodBarRoot), spaced by anchoredPosition too. Icons in separate wrappers and bars in their
// own strip are a layout the add-on's slot expansion can clone cleanly.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public RectTransform m_rootObject;

    public Image[] m_foodIcons;
    public Image[] m_foodBars;
    public TMP_Text[] m_foodTime;
    public RectTransform m_foodBarRoot;
    public RectTransform m_foodBaseBar;

    public RectTransform m_statusEffectListRoot;
    public List<RectTransform> m_statusEffects = new List<RectTransform>();

    // Host hook: how many times the HUD flashed for damage.
    public int m_damageFlashes;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        m_rootObject = NewRect("hudroot", transform);

        m_foodBarRoot = NewRect("healthbar", m_rootObject);
        m_foodBaseBar = NewRect("basebar", m_foodBarRoot);
        RectTransform foodPanel = NewRect("foodpanel", m_rootObject);

        m_foodIcons = new Image[3];
        m_foodBars = new Image[3];
        m_foodTime = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            RectTransform slot = NewRect("food" + i, foodPanel);
            slot.anchoredPosition = new Vector2(0f, -38f * i);

            RectTransform icon = NewRect("foodicon", slot);
            m_foodIcons[i] = icon.gameObject.AddComponent<Image>();
            RectTransform time = NewRect("time", icon);
            m_foodTime[i] = time.gameObject.AddComponent<TextMeshProUGUI>();

            RectTransform bar = NewRect("bar", m_foodBarRoot);
            bar.anchoredPosition = new Vector2(32f * i, 0f);
            m_foodBars[i] = bar.gameObject.AddComponent<Image>();

            // Nothing eaten yet: the slot shows nothing.
            icon.gameObject.SetActive(false);
            bar.gameObject.SetActive(false);
        }

        m_statusEffectListRoot = NewRect("statuseffects", m_rootObject);
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }

        UpdateFood(player);
        UpdateStatusEffects(player.GetSEMan().GetStatusEffects());
    }

    // One slot per food, in the order eaten: icon, remaining-time fill on its bar, minutes left.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(Player player)
    {
        List<Player.Food> foods = player.GetFoods();

        // 32 px of health bar per 25 health: the base part for the base health, the whole bar
        // for the maximum health.
        m_foodBaseBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, player.GetBaseFoodHP() / 25f * 32f);
        m_foodBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Ceil(player.GetMaxHealth() / 25f * 32f));

        for (int i = 0; i < m_foodIcons.Length; i++)
        {
            Image icon = m_foodIcons[i];
            Image bar = m_foodBars[i];
            TMP_Text time = m_foodTime[i];
            if (i < foods.Count)
            {
                Player.Food food = foods[i];
                icon.gameObject.SetActive(true);
                icon.sprite = food.m_item.GetIcon();
                icon.color = Color.white;

                float burnTime = food.m_item.m_shared.m_foodBurnTime;
                bar.gameObject.SetActive(true);
                bar.fillAmount = burnTime > 0f ? Mathf.Clamp01(food.m_time / burnTime) : 1f;

                time.gameObject.SetActive(true);
                time.text = Mathf.CeilToInt(food.m_time / 60f) + "m";
            }
            else
            {
                icon.gameObject.SetActive(false);
                bar.gameObject.SetActive(false);
                time.gameObject.SetActive(false);
            }
        }
    }

    // One icon per effect, paired by index: sprite, name, and for effects that run out a time bar
    // and the time left.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
        while (m_statusEffects.Count > statusEffects.Count)
        {
            RectTransform last = m_statusEffects[m_statusEffects.Count - 1];
            m_statusEffects.RemoveAt(m_statusEffects.Count - 1);
            Object.Destroy(last.gameObject);
        }

        while (m_statusEffects.Count < statusEffects.Count)
        {
            m_statusEffects.Add(NewStatusIcon(m_statusEffects.Count));
        }

        for (int i = 0; i < statusEffects.Count; i++)
        {
            StatusEffect se = statusEffects[i];
            RectTransform icon = m_statusEffects[i];
            icon.GetComponent<Image>().sprite = se.m_icon;
            icon.Find("Name").GetComponent<TMP_Text>().text = Localization.instance.Localize(se.m_name);

            bool timed = se.m_ttl > 0f;
            Transform timeBar = icon.Find("TimeBar");
            Transform cooldown = icon.Find("Cooldown");
            timeBar.gameObject.SetActive(timed);
            cooldown.gameObject.SetActive(timed);
            if (timed)
            {
                float left = se.m_ttl - se.GetDuration();
                timeBar.GetComponent<Image>().fillAmount = Mathf.Clamp01(left / se.m_ttl);
                cooldown.GetComponent<TMP_Text>().text = left >= 60f
                    ? Mathf.CeilToInt(left / 60f) + "m"
                    : Mathf.CeilToInt(left) + "s";
            }
        }
    }

    public void DamageFlash()
    {
        m_damageFlashes++;
    }

    // Host hook: the food slots and status icons as drawn, the health bar's sizes and how often DamageFlash ran.
    public string Describe()
    {
        var sb = new StringBuilder();
        for (int i = 0; i < m_foodIcons.Length; i++)
        {
            Image icon = m_foodIcons[i];
            if (icon == null || !icon.gameObject.activeInHierarchy)
            {
                continue;
            }

            sb.Append("slot ").Append(i).Append(' ').Append(icon.sprite != null ? icon.sprite.name : "-");

            TMP_Text time = i < m_foodTime.Length ? m_foodTime[i] : null;
            if (time != null && time.gameObject.activeInHierarchy)
            {
                sb.Append(" time ").Append(time.text);
            }

            Transform count = icon.transform.Find("Fatty_StackCount");
            if (count != null && count.gameObject.activeSelf)
            {
                sb.Append(" count ").Append(count.GetComponent<TMP_Text>().text);
            }

            Transform cells = icon.transform.Find("Fatty_SegmentBar");
            if (cells != null && cells.gameObject.activeSelf)
            {
                for (int c = 0; c < cells.childCount; c++)
                {
                    Transform cell = cells.GetChild(c);
                    if (cell.gameObject.activeSelf)
                    {
                        sb.Append(" cell ").Append(Format(cell.GetComponent<Image>().color));
                    }
                }
            }
            sb.AppendLine();
        }

        // The slot wrappers that hold their place in the food strip (an empty one keeps its space),
        // with where each sits.
        sb.Append("slots ").Append(m_foodIcons.Length).Append(" shown");
        var shown = new StringBuilder();
        int shownCount = 0;
        foreach (Image icon in m_foodIcons)
        {
            if (icon != null && icon.transform.parent is RectTransform slot && slot.gameObject.activeInHierarchy)
            {
                shownCount++;
                shown.Append(' ').Append(Format(slot.anchoredPosition.x)).Append(',').Append(Format(slot.anchoredPosition.y));
            }
        }
        sb.Append(' ').Append(shownCount).Append(" at").Append(shown).AppendLine();

        foreach (RectTransform icon in m_statusEffects)
        {
            Transform timeBar = icon.Find("TimeBar");
            Transform cooldown = icon.Find("Cooldown");
            sb.Append("status ").Append(icon.Find("Name").GetComponent<TMP_Text>().text)
                .Append(" timebar ").Append(timeBar.gameObject.activeSelf ? "on" : "off")
                .Append(" cooldown ").Append(cooldown.gameObject.activeSelf ? "on " + cooldown.GetComponent<TMP_Text>().text : "off");
            Sprite sprite = icon.GetComponent<Image>().sprite;
            Texture2D texture = sprite != null ? sprite.texture : null;
            sb.Append(" icon ").Append(texture != null ? texture.name + " " + texture.width + "x" + texture.height : "-")
                .AppendLine();
        }

        sb.Append("healthbar ").Append(m_foodBarRoot.sizeDelta.x.ToString("0.##", CultureInfo.InvariantCulture))
            .Append(" base ").Append(m_foodBaseBar.sizeDelta.x.ToString("0.##", CultureInfo.InvariantCulture));
        sb.AppendLine().Append("damage flashes ").Append(m_damageFlashes);
        return sb.ToString();
    }

    private RectTransform NewStatusIcon(int index)
    {
        RectTransform icon = NewRect("StatusEffect", m_statusEffectListRoot);
        icon.anchoredPosition = new Vector2(-40f * index, 0f);
        icon.gameObject.AddComponent<Image>();
        NewRect("Name", icon).gameObject.AddComponent<TextMeshProUGUI>();
        NewRect("TimeBar", icon).gameObject.AddComponent<Image>();
        NewRect("Cooldown", icon).gameObject.AddComponent<TextMeshProUGUI>();
        return icon;
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    // Adding 0 turns -0 into 0.
    private static string Format(float v)
    {
        return (v + 0f).ToString("0.##", CultureInfo.InvariantCulture);
    }

    private static string Format(Color c)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00},{1:0.00},{2:0.00},{3:0.00})", c.r, c.g, c.b, c.a);
    }
}
