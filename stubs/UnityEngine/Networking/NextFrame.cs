// Stand-in for the engine's own work that ends on a later frame (a download finishing, an ad video closing): a hidden object runs it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal sealed class NextFrame : MonoBehaviour
    {
        static readonly List<(int frame, Action action)> queue = new List<(int, Action)>();
        static NextFrame runner;

        /// <summary>Runs the action in the Update phase of the next engine frame (never in the frame that queued it).</summary>
        internal static void Run(Action action)
        {
            queue.Add((Time.frameCount, action));
            if (runner == null)
            {
                var go = new GameObject("NextFrame") { hideFlags = HideFlags.HideInHierarchy };
                runner = go.AddComponent<NextFrame>();
                DontDestroyOnLoad(go);
            }
        }

        void Update()
        {
            foreach (var item in queue.Where(q => q.frame < Time.frameCount).ToArray())
            {
                queue.Remove(item);
                try
                {
                    item.action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
