/*
 * The host's game: loads the add-on the way BepInEx's loader does, builds the game's objects in the
 * game's order (ObjectDB, ZNet, ZNetScene, Hud, camera, the local Player's spawn), runs frames and
 * carries out the typed commands. Stand-in only; the game itself is not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using BepInEx;
using BepInEx.Bootstrap;
using ServerSync;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Host
{
    public sealed class GameHost
    {
        private readonly HostOptions _options;
        private readonly TextWriter _out;
        private Player _player;
        private string ProfilePath => Path.Combine(_options.DataFolder, "characters", _options.PlayerName + ".json");

        public GameHost(HostOptions options, TextWriter output)
        {
            _options = options;
            _out = output;
        }

        public void Boot()
        {
            Directory.CreateDirectory(_options.DataFolder);
            Paths.SetDataFolder(_options.DataFolder);

            // The loader: other plug-ins first (as asked), then the add-on.
            foreach (string plugin in _options.Plugins) Plugins.OtherPlugins.Load(plugin);
            Chainloader.LoadPlugin(typeof(Fatty.FattyPlugin).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<BepInPlugin>() != null));

            // The game: its item database (the menu's, copied into the world's), network, scene,
            // HUD, camera and UI, then the local player's spawn.
            var menuDb = new GameObject("ObjectDB_menu").AddComponent<ObjectDB>();
            ItemList.Fill(menuDb, Path.Combine(AppContext.BaseDirectory, "items.json"));
            var worldDb = new GameObject("_GameMain").AddComponent<ObjectDB>();
            if (!_options.LateItems) worldDb.CopyOtherDB(menuDb);

            ZNet.SetServer(_options.Server);
            new GameObject("ZNet").AddComponent<ZNet>();
            new GameObject("ZNetScene").AddComponent<ZNetScene>();
            if (_options.LateItems) worldDb.CopyOtherDB(menuDb);
            UnityEngine.Object.Destroy(menuDb.gameObject);
            new GameObject("Hud").AddComponent<Hud>();
            new GameObject("Chat").AddComponent<Chat>();
            var camera = new GameObject("Main Camera");
            var cameraProfile = new PostProcessingProfile();
            // The game puts the user's graphics setting on the camera's motion blur.
            cameraProfile.motionBlur.enabled = GraphicsSettingsManager.Instance.ActiveSettings.m_motionBlur;
            camera.AddComponent<PostProcessingBehaviour>().profile = cameraProfile;
            camera.AddComponent<CameraEffects>();

            var playerObject = new GameObject("Player");
            _player = playerObject.AddComponent<Player>();
            _player.SetPlayerName(_options.PlayerName);
            LoadProfile();
            _player.OnSpawned();
            FlushMessages();
        }

        /// <summary>Runs one typed command; false once the host should exit.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            try
            {
                switch (words[0])
                {
                    case "eat": Eat(words[1], words.Length > 2 ? int.Parse(words[2]) : 1); break;
                    case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "key":
                        Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                        Frame();
                        break;
                    case "mouse":
                        GuiLoop.QueueMouse(Num(words[1]), Num(words[2]), words[3]);
                        Frame();
                        break;
                    case "click":
                        GuiLoop.QueueClick(line.Trim().Substring(6));
                        Frame();
                        break;
                    case "open":
                    case "close":
                        SetVisible(words[1], words[0] == "open");
                        Frame();
                        break;
                    case "stats": _out.Write(Stats()); break;
                    case "hud": _out.WriteLine(Hud.instance.Describe()); break;
                    case "gui": _out.WriteLine(GuiLoop.Describe()); break;
                    case "sync": _out.Write(Sync()); break;
                    case "peer":
                        ZNetPeer peer = ZNet.instance.AddPeer(words[1]);
                        _out.WriteLine($"peer {peer.m_playerName} uid={peer.m_uid}");
                        break;
                    case "rpc":
                        ZRoutedRpc.instance.Deliver(PeerId(words[1]), words[2], words.Skip(3).ToArray());
                        break;
                    case "quit":
                        Quit();
                        return false;
                    default:
                        _out.WriteLine($"unknown command: {words[0]}");
                        break;
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is ArgumentException)
            {
                _out.WriteLine($"bad command: {line} ({ex.Message})");
            }
            FlushMessages();
            _out.Flush();
            return true;
        }

        public void Quit()
        {
            SaveProfile();
            UnityEngine.Object.Destroy(Chainloader.ManagerObject);
            if (ZNet.instance != null) UnityEngine.Object.Destroy(ZNet.instance.gameObject);
            FlushMessages();
            // The camera as the unloaded plug-in left it.
            _out.WriteLine(Blur());
            _out.WriteLine("bye");
            _out.Flush();
        }

        /// <summary>
        /// Unity advances frames by itself, but here a frame runs only when a command asks for one,
        /// and each lasts the fixed FrameTime, so key, mouse, click, open and close each take
        /// exactly one frame.
        /// </summary>
        private void Frame() => Engine.Frame(_options.FrameTime);

        private void Wait(float seconds)
        {
            // Unity's frame times vary, but here wait turns the seconds into whole fixed frames,
            // at least one: 0.3 s at 0.1 s frames gives 3 frames, and 0.01 s still gives 1.
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / _options.FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Frame();
                FlushMessages();
            }
        }

        private void Eat(string prefabName, int count)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            if (prefab == null)
            {
                _out.WriteLine($"no item {prefabName}");
                return;
            }
            for (int i = 0; i < count; i++)
            {
                // The inventory's copy of the item, as the game hands it to ConsumeItem.
                ItemDrop.ItemData item = ItemList.NewItem(prefab);
                bool used = _player.ConsumeItem(item, true);
                _out.WriteLine($"eat {prefabName}: {(used ? "eaten" : "refused")}");
                FlushMessages();
            }
        }

        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static long PeerId(string name)
        {
            if (name == "server") return ZNet.instance.GetServerPeer()?.m_uid ?? 0L;
            ZNetPeer peer = ZNet.instance.GetPeers().FirstOrDefault(p => p.m_playerName == name);
            if (peer == null) throw new ArgumentException($"no peer {name}");
            return peer.m_uid;
        }

        private static void SetVisible(string what, bool visible)
        {
            switch (what)
            {
                case "chat": Chat.instance.SetFocus(visible); break;
                case "console": Console.SetVisible(visible); break;
                case "textinput": TextInput.SetVisible(visible); break;
                case "menu": Menu.SetVisible(visible); break;
                case "inventory": InventoryGui.SetVisible(visible); break;
                default: throw new ArgumentException($"nothing called {what}");
            }
        }

        private void FlushMessages()
        {
            foreach (string m in MessageHud.Shown) _out.WriteLine("message " + m);
            MessageHud.Shown.Clear();
        }

        private string Stats()
        {
            Player p = _player;
            var sb = new StringBuilder();
            sb.AppendLine(F($"health {p.GetHealth():0.##}/{p.GetMaxHealth():0.##} stamina {p.GetMaxStamina():0.##} eitr {p.GetMaxEitr():0.##}"));
            sb.AppendLine(F($"base hp {p.m_baseHP:0.##} stamina {p.m_baseStamina:0.##} carry {p.m_maxCarryWeight:0.##} effective carry {p.GetMaxCarryWeight():0.##}"));
            sb.AppendLine(F($"regen stamina {p.m_staminaRegen:0.###} eitr {p.m_eiterRegen:0.###} health x{p.HealthRegenMultiplier():0.###}"));
            foreach (Player.Food f in p.GetFoods())
            {
                sb.AppendLine(F($"food {f.m_name} time {f.m_time:0.#} hp {f.m_health:0.##} stamina {f.m_stamina:0.##} eitr {f.m_eitr:0.##}"));
            }
            // Objects attached to the player (effects played on it), until they are destroyed.
            for (int i = 0; i < p.transform.childCount; i++) sb.AppendLine("attached " + p.transform.GetChild(i).gameObject.name);
            foreach (StatusEffect se in p.GetSEMan().GetStatusEffects())
            {
                string left = se.m_ttl > 0f ? F($"{se.m_ttl - se.GetDuration():0.#}s") : "permanent";
                sb.AppendLine($"effect {se.name} {left}");
                string values = Values(se);
                if (values.Length > 0) sb.AppendLine($"values {se.name}{values}");
            }
            foreach (KeyValuePair<string, string> kv in p.m_customData.OrderBy(kv => kv.Key, StringComparer.Ordinal))
            {
                sb.AppendLine($"data {kv.Key} = {kv.Value}");
            }
            sb.AppendLine(Blur());
            return sb.ToString();
        }

        // The camera's motion blur as the post-processing profile holds it.
        private static string Blur()
        {
            MotionBlurModel blur = CameraEffects.instance.GetComponent<PostProcessingBehaviour>().profile.motionBlur;
            return F($"blur {(blur.enabled ? "on" : "off")} shutter {blur.settings.shutterAngle:0.#} blending {blur.settings.frameBlending:0.###} samples {blur.settings.sampleCount}");
        }

        // What a stat effect changes: every value that differs from the neutral one.
        private static string Values(StatusEffect se)
        {
            if (se is not SE_Stats s) return "";
            var sb = new StringBuilder();
            void Mul(string name, float value)
            {
                if (value != 1f) sb.Append(F($" {name} x{value:0.###}"));
            }
            void Add(string name, float value)
            {
                if (value != 0f) sb.Append(F($" {name} {value:+0.###;-0.###}"));
            }
            Mul("health-regen", s.m_healthRegenMultiplier);
            Mul("stamina-regen", s.m_staminaRegenMultiplier);
            Mul("eitr-regen", s.m_eitrRegenMultiplier);
            if (s.m_skillLevel != Skills.SkillType.None) Add(s.m_skillLevel.ToString(), s.m_skillLevelModifier);
            if (s.m_skillLevel2 != Skills.SkillType.None) Add(s.m_skillLevel2.ToString(), s.m_skillLevelModifier2);
            if (s.m_modifyAttackSkill != Skills.SkillType.None) Mul("damage-" + s.m_modifyAttackSkill, s.m_damageModifier);
            Add("speed", s.m_speedModifier);
            Add("swim-speed", s.m_swimSpeedModifier);
            Add("swim-stamina", s.m_swimStaminaUseModifier);
            Add("stagger", s.m_staggerModifier);
            Add("block-stamina", s.m_blockStaminaUseModifier);
            Add("carry", s.m_addMaxCarryWeight);
            return sb.ToString();
        }

        private static string Sync()
        {
            var sb = new StringBuilder();
            foreach (ConfigSync sync in ConfigSync.ConfigSyncs)
            {
                sb.AppendLine($"sync {sync.Name} {sync.DisplayName} {sync.CurrentVersion} min {sync.MinimumRequiredVersion}");
                if (sync.LockingConfigEntry != null) sb.AppendLine($"locking [{sync.LockingConfigEntry.Definition.Section}] {sync.LockingConfigEntry.Definition.Key}");
                foreach (var entry in sync.Entries) sb.AppendLine($"synced [{entry.Definition.Section}] {entry.Definition.Key}");
            }
            return sb.ToString();
        }

        private void LoadProfile()
        {
            if (!File.Exists(ProfilePath)) return;
            var data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ProfilePath));
            foreach (KeyValuePair<string, string> kv in data) _player.m_customData[kv.Key] = kv.Value;
        }

        private void SaveProfile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath));
            File.WriteAllText(ProfilePath, JsonSerializer.Serialize(_player.m_customData));
        }

        private static string F(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
    }
}
