/*
 * Supervisors wrap one Unity component and switch it between running and stopped through a shared
 * Begin/Halt pair. Each call first toggles the enabled flag when the component is a Behaviour,
 * then hands off to the subclass hook that plays or stops the component. Construction already
 * halts the component, so a new supervisor leaves its component disabled and stopped until Begin
 * is called. SlaveAttribute tags each nested supervisor with the component type its constructor
 * accepts.
 */
using System;
using HardCore;
using UnityEngine;

namespace HardCore.Unity.Spawning
{
    /// <summary>
    /// Records one component type; each nested supervisor below carries it, naming the type it
    /// wraps.
    /// </summary>
    public class SlaveAttribute : Attribute
    {
        private readonly Type type;
        public SlaveAttribute(Type type)
        {
            this.type = type;
        }
        public Type Type {
            get {return type;}
        }
    }

    public abstract class Supervisor
    {
        public Supervisor(Component component)
        {
            this.component = component;
            // Calls the subclass OnHalt before the subclass constructor body runs, so a supervisor
            // built on a null component reaches the hooks' null checks before its assert fires.
            Halt();
        }

        public Component Component {
            get {return component;}
        }
        private readonly Component component;

        public virtual void Begin()
        {
            // A ParticleSystem is not a Behaviour, so for Particles this cast yields null and only
            // the play and stop hooks act.
            var behaviour = component as Behaviour;
            if (behaviour != null)
            {
                behaviour.enabled = true;
            }

            OnBegin();
        }

        public virtual void Halt()
        {
            var behaviour = component as Behaviour;
            if (behaviour != null)
            {
                behaviour.enabled = false;
            }

            OnHalt();
        }

        protected abstract void OnBegin();
        protected abstract void OnHalt();

        [SlaveAttribute(typeof(AudioSource))]
        public class Audio : Supervisor
        {
            public Audio(AudioSource source) : base(source)
            {
                Debug.Assert(AudioSource != null, () => "Null AudioSource to supervise!");
            }

            protected AudioSource AudioSource {
                get {return (AudioSource)Component;}
            }

            protected override void OnBegin()
            {
                if (AudioSource != null)
                {
                    AudioSource.Play();
                }
            }

            protected override void OnHalt()
            {
                if (AudioSource != null)
                {
                    AudioSource.Stop();
                }
            }
        }

        [SlaveAttribute(typeof(ParticleSystem))]
        public class Particles : Supervisor
        {
            public Particles(ParticleSystem source) : base(source)
            {
                Debug.Assert(ParticleSystem != null, () => "Null ParticleSystem to supervise!");
            }

            protected ParticleSystem ParticleSystem {
                get {return (ParticleSystem)Component;}
            }

            protected override void OnBegin()
            {
                if (ParticleSystem != null)
                {
                    ParticleSystem.Play();
                }
            }

            protected override void OnHalt()
            {
                if (ParticleSystem != null)
                {
                    ParticleSystem.Stop();
                }
            }
        }
    }
}
