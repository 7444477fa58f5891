/*
 * A sender component with a serialized, inspector-read-only speed that defaults to 1 and that
 * subclasses may override. Each received message first calls Animate, which does nothing here, and
 * then runs the base receive handling. isRunning has no setter, so it stays false unless
 * overridden.
 */
using UnityEngine;

namespace SlotsGame.SharedResources
{
    public class AnimationComponent : Sender_Generic, ISpeedScalable, IParallelTask
    {
        [NaughtyAttributes.ReadOnly, SerializeField] private float _speed = 1;

        public virtual float speed
        {
            get
            {
                return _speed;
            }
            set
            {
                _speed = value;
            }
        }

        public virtual bool isRunning { get; }

        protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
        {
            Animate();
            return base.After_Receiving(sender, data);
        }

        public virtual void Animate()
        {

        }
    }
}
