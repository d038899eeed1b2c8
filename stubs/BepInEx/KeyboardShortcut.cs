/*
 * Stand-in for BepInEx.Configuration.KeyboardShortcut: a main key plus held modifiers, written as
 * "F8" or "F8 + LeftControl" in the .cfg file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        private readonly KeyCode[] _allKeys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            // Modifiers are kept once each, without the main key or None, in key order.
            _allKeys = new[] { mainKey }
                .Concat(modifiers.Distinct().Where(k => k != mainKey && k != KeyCode.None).OrderBy(k => (int)k))
                .ToArray();
        }

        public KeyCode MainKey => _allKeys != null && _allKeys.Length > 0 ? _allKeys[0] : KeyCode.None;

        public IEnumerable<KeyCode> Modifiers => _allKeys?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        /// <summary>True on the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown()
        {
            if (MainKey == KeyCode.None || !Input.GetKeyDown(MainKey))
            {
                return false;
            }

            return Modifiers.All(Input.GetKey);
        }

        public string Serialize()
        {
            return MainKey == KeyCode.None ? string.Empty : string.Join(" + ", _allKeys);
        }

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => (KeyCode)Enum.Parse(typeof(KeyCode), part, true))
                .ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString()
        {
            return MainKey == KeyCode.None ? "Not set" : Serialize();
        }
    }
}
