// Stand-in for small game classes (global namespace): Skills, MessageHud, Game, Localization,
// ZNetScene, ZNetView, CameraEffects and GraphicsSettingsManager. Only what src/ uses, plus the
// shown-message list and the word table the host fills.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Skills
{
    public enum SkillType
    {
        None,
        Swords,
        Axes,
        Blocking,
        WoodCutting,
        ElementalMagic,
        BloodMagic,
        Run,
        Jump,
        Swim,
        Fishing,
        All
    }
}

// The on-screen message display. Host hook: Shown keeps every message as "TYPE: text", localized.
public class MessageHud
{
    public enum MessageType
    {
        TopLeft,
        Center
    }

    public static List<string> Shown = new List<string>();

    public static void Show(MessageType type, string text)
    {
        Shown.Add(type + ": " + Localization.instance.Localize(text));
    }
}

public class Game
{
    public static int m_worldLevel;
}

// Replaces $tokens in text with words of the current language; unknown tokens are left as they are.
public class Localization
{
    public static Localization instance = new Localization();

    private static readonly Regex Token = new Regex(@"\$([A-Za-z0-9_]+)");

    public Dictionary<string, string> m_words = new Dictionary<string, string>
    {
        { "item_food_health", "Health" },
        { "item_food_stamina", "Stamina" },
        { "item_food_eitr", "Eitr" },
    };

    // Host hook: adds or replaces a word; the key may be given with or without its '$'.
    public void AddWord(string key, string value)
    {
        m_words[key.TrimStart('$')] = value;
    }

    public string Localize(string text)
    {
        return Token.Replace(text, m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }
}

// A networked object's view. In this process every object is its own owner's; the view is valid
// while its object lives.
public class ZNetView : MonoBehaviour
{
    public bool m_isOwner;

    public bool IsValid()
    {
        return this;
    }

    public void ClaimOwnership()
    {
        m_isOwner = true;
    }

    public void Destroy()
    {
        Object.Destroy(gameObject);
    }
}

public class CameraEffects : MonoBehaviour
{
    public static CameraEffects instance;

    public void Awake()
    {
        instance = this;
    }
}

// The user's graphics settings. Host hook: ActiveSettings.m_motionBlur can be set.
public class GraphicsSettingsManager
{
    public class GraphicsSettings
    {
        public bool m_motionBlur = true;
    }

    public static GraphicsSettingsManager Instance = new GraphicsSettingsManager();

    public GraphicsSettings ActiveSettings = new GraphicsSettings();
}
