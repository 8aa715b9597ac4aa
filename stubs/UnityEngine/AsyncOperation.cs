// Stand-in for Unity (UnityEngine): a pending scene load, done on the next frame.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A scene load or unload in progress.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
