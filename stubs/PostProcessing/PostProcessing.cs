/*
 * Stand-in for Unity's post-processing stack v1 (UnityEngine.PostProcessing): the behaviour on the
 * camera, its profile and the motion-blur model. Nothing renders; the values are kept so the host
 * can print what the camera would blur with.
 */
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : Component
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public MotionBlurModel motionBlur = new MotionBlurModel();
    }

    public class MotionBlurModel
    {
        public struct Settings
        {
            public float shutterAngle;
            public int sampleCount;
            public float frameBlending;

            public static Settings defaultSettings => new Settings { shutterAngle = 270f, sampleCount = 10, frameBlending = 0f };
        }

        public bool enabled { get; set; }
        public Settings settings { get; set; } = Settings.defaultSettings;
    }
}
