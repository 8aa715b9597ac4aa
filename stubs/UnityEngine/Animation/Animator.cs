// Stand-in for Unity (UnityEngine animation): an animator that keeps its parameters; it plays no clips.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animator without clips: it keeps the parameters set on it. Animation events
    /// are methods that the host calls on the game's components.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, (AnimatorControllerParameterType type, bool value)> values = new Dictionary<string, (AnimatorControllerParameterType type, bool value)>();

        /// <summary>The parameters set so far.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var p in values) list.Add(new AnimatorControllerParameter { name = p.Key, type = p.Value.type });
                return list.ToArray();
            }
        }

        public void SetBool(string name, bool value) => values[name] = (AnimatorControllerParameterType.Bool, value);

        public void SetTrigger(string name) => values[name] = (AnimatorControllerParameterType.Trigger, true);

        public void ResetTrigger(string name) => values[name] = (AnimatorControllerParameterType.Trigger, false);

        /// <summary>Plays a state; without clips there is nothing to play.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
        }

        /// <summary>The clips of the current state: one, as each state of the game's controllers plays one clip (blank art).</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new[] { new AnimatorClipInfo { clip = new AnimationClip() } };
    }

    /// <summary>A parameter of an animator: its name and type.</summary>
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    /// <summary>The kinds of animator parameters.</summary>
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>A clip playing in an animator state.</summary>
    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    /// <summary>An animation clip; art is blank here, so its length is 0 s unless set.</summary>
    public class AnimationClip : Object
    {
        public float length;
    }
}
