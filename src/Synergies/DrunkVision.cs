/*
 * Fades the camera's motion blur towards a drunk setting while the local player has the Drunk
 * status. Tick runs each frame and moves an intensity from 0 to 1 over three seconds, or back down
 * over five. The first time the intensity rises, it captures the profile's motion-blur settings,
 * then writes blended settings every frame. It restores the captured settings when the intensity
 * reaches zero, when the camera profile changes, or when Shutdown is called. Restore always clears
 * the capture state together.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using Fatty.Configuration;

namespace Fatty.Synergies
{
    /// <summary>
    /// Motion-blur effect while Drunk. Drives the camera's post-processing
    /// profile directly: the MotionBlur settings are captured, tweened towards
    /// a drunk target while the effect is active, and restored once the blur
    /// has faded out or the profile changes.
    /// </summary>
    internal static class DrunkVision
    {
        private const float FadeInSeconds = 3f;
        private const float FadeOutSeconds = 5f;

        // Target range; the actual value comes from ConfigManager.drunkBlurStrength.
        private const float MinFrameBlending = 0.25f;
        private const float MaxFrameBlending = 0.88f;
        private const float MinShutterAngle = 200f;
        private const float MaxShutterAngle = 360f;
        private const int DrunkSampleCount = 16;

        /// <summary>
        /// Current blend in 0..1; changed only by Tick and Shutdown.
        /// </summary>
        private static float _intensity;

        // Captured clean state of the profile this effect is currently driving.
        private static PostProcessingProfile _profile;
        private static MotionBlurModel.Settings _savedSettings;
        private static bool _savedEnabled;
        /// <summary>
        /// True between capture and Restore, so the blended values are never captured as the clean
        /// state.
        /// </summary>
        private static bool _overriding;

        // The PostProcessingBehaviour lookup is cached per CameraEffects instance.
        private static CameraEffects _cachedEffects;
        private static PostProcessingBehaviour _cachedBehaviour;

        internal static void Tick(float dt)
        {
            bool wants = WantsBlur();
            // Fast in, slow out.
            float rate = wants ? 1f / FadeInSeconds : 1f / FadeOutSeconds;
            // A negative dt counts as zero. Fading in at dt 0.5 adds about 0.167 per step, so the
            // fade reaches 1 after three seconds, and fading out from 1 reaches 0 after five.
            _intensity = Mathf.MoveTowards(_intensity, wants ? 1f : 0f, rate * Mathf.Max(0f, dt));

            PostProcessingProfile current = CurrentProfile();

            // Another effect replaced the profile: hand the old one back first.
            if (_overriding && current != _profile) Restore();

            // Fully faded out: hand the profile back if one is held; if no capture was made there
            // is nothing to undo.
            if (_intensity <= 0f)
            {
                if (_overriding) Restore();
                return;
            }

            // No camera behaviour this frame: the intensity still advances, but nothing is
            // written.
            if (current == null) return;

            // Capture only once per override, so later frames never save their own blended values.
            if (!_overriding)
            {
                _profile = current;
                _savedSettings = current.motionBlur.settings;
                _savedEnabled = current.motionBlur.enabled;
                _overriding = true;
            }

            Apply(current, _intensity);
        }

        internal static void Shutdown()
        {
            _intensity = 0f;
            if (_overriding) Restore();
        }

        private static bool WantsBlur()
        {
            if (ConfigManager.drunkMotionBlur == null || !ConfigManager.drunkMotionBlur.Value) return false;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || DrinkBuffs.DrunkHash == 0) return false;
            SEMan seman = player.GetSEMan();
            return seman != null && seman.HaveStatusEffect(DrinkBuffs.DrunkHash);
        }

        private static PostProcessingProfile CurrentProfile()
        {
            CameraEffects ce = CameraEffects.instance;
            if (ce == null) return null;
            // GetComponent runs only when the CameraEffects instance changes.
            if (ce != _cachedEffects)
            {
                _cachedEffects = ce;
                _cachedBehaviour = ce.GetComponent<PostProcessingBehaviour>();
            }
            return _cachedBehaviour != null ? _cachedBehaviour.profile : null;
        }

        private static void Apply(PostProcessingProfile profile, float intensity)
        {
            float strength = Mathf.Clamp01(ConfigManager.drunkBlurStrength.Value);
            // Start from the saved values, or from zero when blur was off.
            float baseShutter = _savedEnabled ? _savedSettings.shutterAngle : 0f;
            float baseBlending = _savedEnabled ? _savedSettings.frameBlending : 0f;
            // smoothstep(0,1,i) = i²(3-2i) for ease-in/out.
            float e = intensity * intensity * (3f - 2f * intensity);
            MotionBlurModel.Settings s = _savedSettings;
            // With strength 0.5 the target is a shutter angle of 280 and a blending of 0.565. At
            // intensity 0.5, e is 0.5, and with blur saved as off the base is 0, giving 140 and
            // 0.2825.
            s.shutterAngle = Mathf.Lerp(baseShutter, Mathf.Lerp(MinShutterAngle, MaxShutterAngle, strength), e);
            s.frameBlending = Mathf.Lerp(baseBlending, Mathf.Lerp(MinFrameBlending, MaxFrameBlending, strength), e);
            // The sample count is raised to 16 when lower, but never lowered from the saved value.
            s.sampleCount = Mathf.Max(_savedSettings.sampleCount, DrunkSampleCount);
            profile.motionBlur.settings = s;
            profile.motionBlur.enabled = true;
        }

        private static void Restore()
        {
            PostProcessingProfile p = _profile;
            // State is cleared before the profile is touched, so a failed restore is not retried
            // on later frames.
            _profile = null;
            _overriding = false;
            if (p == null) return;
            // A throw from an Update restore path would be silent, so contain
            // it and leave a line to read.
            try
            {
                p.motionBlur.settings = _savedSettings;
                // Prefer the player's graphics setting for the enabled state;
                // fall back to the captured state.
                bool enabled = _savedEnabled;
                GraphicsSettingsManager gs = GraphicsSettingsManager.Instance;
                // The player's graphics setting, when available, decides the enabled flag instead
                // of the captured one.
                if (gs != null) enabled = gs.ActiveSettings.m_motionBlur;
                p.motionBlur.enabled = enabled;
            }
            catch (Exception ex)
            {
                FattyPlugin.Instance.Log.LogWarning("Fatty: could not restore motion blur settings. Reason: " + ex.Message);
            }
        }
    }
}
