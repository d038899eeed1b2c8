// Stand-in for the game's UI-state classes (global namespace): InventoryGui, Menu, Console,
// TextInput (each only its static IsVisible()) and Chat (its instance and HasFocus()). Nothing is
// drawn; the host hooks SetVisible/SetFocus open and close them.
//
// Note: this global Console hides System.Console for code in the global namespace or with
// `using System;`; write System.Console there.
using UnityEngine;

public class InventoryGui
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }

    // Host hook.
    public static void SetVisible(bool visible)
    {
        m_visible = visible;
    }
}

public class Menu
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }

    // Host hook.
    public static void SetVisible(bool visible)
    {
        m_visible = visible;
    }
}

public class Console
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }

    // Host hook.
    public static void SetVisible(bool visible)
    {
        m_visible = visible;
    }
}

public class TextInput
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }

    // Host hook.
    public static void SetVisible(bool visible)
    {
        m_visible = visible;
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool m_hasFocus;

    public void Awake()
    {
        instance = this;
    }

    public bool HasFocus()
    {
        return m_hasFocus;
    }

    // Host hook: the chat's input field takes or gives up the keyboard.
    public void SetFocus(bool focus)
    {
        m_hasFocus = focus;
    }
}
