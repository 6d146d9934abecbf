// Stand-in for the Unity engine (no Unity here): the frame loop that Unity's player runs. The
// example and the tests drive the game through Step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Steps one frame of deltaTime seconds: Time and the DSP clock, a pending scene load, the
        /// pending Awake and Start calls, FixedUpdate, trigger enters, Update, then the coroutines.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.now += deltaTime;
            AudioSettings.dspTime += deltaTime;
            SceneManagement.SceneManager.LoadPending();
            Each(b => { if (!b.awoken) b.Wake(); });
            Each(b => { if (b.enabled && !b.started) { b.started = true; b.Send("Start"); } });
            Each(b => { if (b.enabled) b.Send("FixedUpdate"); });
            Enter();
            Each(b => { if (b.enabled) b.Send("Update"); });
            Each(b =>
            {
                foreach (Coroutine coroutine in b.coroutines.ToArray())
                {
                    if (!coroutine.stopped && !coroutine.Step()) b.coroutines.Remove(coroutine);
                }
            });
        }

        /// <summary>
        /// Empties the scene and sets the clocks back to zero.
        /// </summary>
        internal static void Reset()
        {
            ClearScene();
            SceneManagement.SceneManager.Reset();
            Time.now = 0;
            Time.deltaTime = 0f;
            AudioSettings.dspTime = 0;
        }

        internal static void ClearScene()
        {
            foreach (GameObject go in GameObject.scene) go.destroyed = true;
            GameObject.scene.Clear();
            _touching.Clear();
        }

        /// <summary>
        /// Calls the action on each behaviour of the scene while its object is active.
        /// </summary>
        private static void Each(Action<MonoBehaviour> action)
        {
            foreach (MonoBehaviour behaviour in GameObject.scene.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.gameObject.activeInHierarchy) action(behaviour);
            }
        }

        private static void Enter()
        {
            List<Collider> live = GameObject.scene.SelectMany(go => go.components).OfType<Collider>().Where(c => c.live).ToList();
            _touching.RemoveWhere(pair => !pair.Item1.live || !pair.Item2.live);
            foreach (Collider trigger in live.Where(c => c.isTrigger))
            {
                foreach (Collider other in live.Where(c => c != trigger))
                {
                    if (!other.Touches(trigger.transform.position, trigger.radius))
                    {
                        _touching.Remove((trigger, other));
                    }
                    else if (_touching.Add((trigger, other)) && trigger.gameObject.activeInHierarchy)
                    {
                        foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
                        {
                            if (behaviour.enabled) behaviour.Send("OnTriggerEnter", other);
                        }
                    }
                }
            }
        }
    }
}
