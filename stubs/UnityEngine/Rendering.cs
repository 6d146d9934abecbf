// Stand-in for the Unity engine (no Unity here): renderers, materials, meshes, curves, the
// animator, the camera and the audio listener. No picture is drawn; the state is kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public Material material { get; set; }

        /// <summary>
        /// Replaces the block's values with the ones stored on this renderer.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values = new Dictionary<string, object>(_block.values);
        }

        /// <summary>
        /// Stores a copy, so later changes to the block need another call.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = new MaterialPropertyBlock { values = new Dictionary<string, object>(properties.values) };
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector2[] uv { get; set; }
    }

    public sealed class Material : Object
    {
        public Vector2 mainTextureOffset { get; set; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
    }

    public struct Keyframe
    {
        internal float time;
        internal float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public sealed class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys;
        }

        /// <summary>
        /// Eases between keys with the flat tangents that Keyframe(time, value) gives, and holds
        /// the end values outside them.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= _keys[0].time) return _keys[0].value;
            for (int i = 1; i < _keys.Length; i++)
            {
                if (time < _keys[i].time)
                {
                    float s = (time - _keys[i - 1].time) / (_keys[i].time - _keys[i - 1].time);
                    return _keys[i - 1].value + (_keys[i].value - _keys[i - 1].value) * s * s * (3f - 2f * s);
                }
            }
            return _keys[_keys.Length - 1].value;
        }
    }

    /// <summary>
    /// Keeps the triggers that are set; there is no state machine to consume them.
    /// </summary>
    public class Animator : Behaviour
    {
        internal readonly HashSet<string> triggers = new HashSet<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
    }

    public sealed class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>
        /// The clip holds no keys here, so sampling leaves the object as it is.
        /// </summary>
        public void SampleAnimation(GameObject go, float time)
        {
        }
    }

    public class Camera : Behaviour
    {
    }

    public class AudioListener : Behaviour
    {
    }
}
