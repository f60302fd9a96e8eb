// Stand-in for UnityEngine's Animator, RuntimeAnimatorController, AnimationClip, ParticleSystem and WindZone.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];

        /// <summary>A blank controller with one blank clip, for an Animator that a scene holds.</summary>
        internal static RuntimeAnimatorController Blank(string name)
        {
            return new RuntimeAnimatorController { name = name, animationClips = new[] { new AnimationClip { name = name } } };
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        bool controllerSet;

        /// <summary>The state last played, with its layer and normalized time.</summary>
        internal string stateName;
        internal int layer;
        internal float normalizedTime;

        /// <summary>An Animator of a scene object comes with a blank controller; one added by code has none.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get
            {
                if (!controllerSet && gameObject != null && gameObject.isPlaceholder)
                {
                    controller = RuntimeAnimatorController.Blank(gameObject.name);
                    controllerSet = true;
                }
                return controller;
            }
            set
            {
                controller = value;
                controllerSet = true;
            }
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName;
            this.layer = layer;
            this.normalizedTime = normalizedTime;
            // Unlike Unity, nothing is animated: the state is only stored, and a placeholder
            // starts a one-second clip whose end sends events.
            AnimationEvents.Play(gameObject);
        }
    }

    public class ParticleSystem : Component
    {
        bool emissionEnabled = true;
        internal int emitted;

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying { get; private set; }

        /// <summary>
        /// Emit only adds to a count, where Unity would spawn the particles.
        /// </summary>
        public void Emit(int count) { emitted += count; }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }

    public class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }
}
