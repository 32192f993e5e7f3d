/*
 * Drives every ParticleSystem found under the object it is attached to. Awake collects the systems
 * once. The static Activate finds or adds the controller on a root and hands it the options.
 * Activation turns the object on and, if a Parent option is given, reparents it. It then restarts
 * all systems when a Restart option is present, or otherwise only the non-looping ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HardCore;
using HardCore.Unity;
using UnityEngine;
using Debug = HardCore.Debug;

public class HardCoreParticleSystemController : MonoBehaviour {
    List<ParticleSystem> particleSystems;

    public abstract class Option {
        protected Option() {
        }
    }

    public class Restart : Option {
    }

    public class Parent : Option {
        public readonly Transform Transform;
        public readonly Vector3   Offset;

        public Parent(Transform transform) {
            Transform = transform;
            Offset    = Vector3.zero;
        }

        public Parent(Transform transform, Vector3 offset) {
            Transform = transform;
            Offset    = offset;
        }
    }

    public static void Activate(GameObject root, params Option[] options)
    {
        var cr = root.GetComponent<HardCoreParticleSystemController>();
        if (cr == null) {
            cr = root.gameObject.AddComponent<HardCoreParticleSystemController>();
        }
        cr.Activate(options);
    }

    public IEnumerable<ParticleSystem> ParticleSystems
    {
        get { return particleSystems; }
    }

    public void Activate(params Option[] options)
    {
        // When the object was inactive and becomes active in the hierarchy, this lets Awake run
        // and fill the list before it is used below.
        gameObject.SetActive(true);
        // SingleOrDefault throws if more than one Parent option is passed, and the same holds for
        // Restart.
        var parent = options.OfType<Parent>().SingleOrDefault();
        if (parent != null) {
            SetParent(parent.Transform, parent.Offset);
        }
        var restart = options.OfType<Restart>().SingleOrDefault();
        if (restart != null) {
            RestartAll();
        } else {
            StartNonLooping();
        }
    }

    public void SetParent(Transform parent)
    {
        SetParent(parent, Vector3.zero);
    }

    public void SetParent(Transform parent, Vector3 offset)
    {
        transform.parent        = parent;
        // Setting the parent keeps the world position, so the local position is set afterwards to
        // place the object at the offset in the parent's space.
        transform.localPosition = offset;
    }

    public void RestartAll()
    {
        particleSystems.ForEach((ParticleSystem ps) => RestartParticleSystem(ps));
    }

    public void StartNonLooping()
    {
        particleSystems.ForEach((ParticleSystem ps) => { if (!ps.loop) RestartParticleSystem(ps); });
    }

    void Awake()
    {
        // This call skips inactive children, and systems added later are never picked up.
        particleSystems = GetComponentsInChildren<ParticleSystem>().ToList();
    }

    void RestartParticleSystem(ParticleSystem ps)
    {
        if (ps == null) {
            throw new ArgumentNullException("ps");
        }
        Debug.Log(Channel.Debug, () => string.Format("Controller '{0}' restarting {1} '{2}'.",
                                                     name, ps.GetType().FullName, ps.name));
        ps.Clear(false);
        ps.time = 0;
        ps.Play(false);
    }
}
