/*
 * Relays Unity's collision-enter, trigger-enter and trigger-exit callbacks to subscribers through
 * public events backed by private delegates. It also lets callers switch physics contact with
 * another collider on or off. Each callback is virtual so subclasses can override it, and does
 * nothing when no handler is subscribed.
 */
using UnityEngine;


namespace MobileGameDemo
{
	public class CollisionScript : BaseScript
    {
        public delegate void CollisionEventDelegate(Collision collision);
		public delegate void TriggerEventDelegate(Collider collider);
        
		public bool isPureCollsionObject = false;

        private CollisionEventDelegate CollisionEnter;
		private TriggerEventDelegate TriggerEnter;
		private TriggerEventDelegate TriggerExit;

        public event CollisionEventDelegate CollisionEnterEvent
        {
            add { CollisionEnter += value; }
            remove { CollisionEnter -= value; } 
        }

		public event TriggerEventDelegate TriggerEnterEvent
		{
			add { TriggerEnter += value; }
			remove { TriggerEnter -= value; } 
		}

		public event TriggerEventDelegate TriggerExitEvnet
		{
			add { TriggerExit += value; }
			remove { TriggerExit -= value; } 
		}

		/// <summary>
		/// Uses the first Collider on this GameObject; enable true clears the ignore flag, while
		/// false makes physics ignore contacts between the pair.
		/// </summary>
		public void SetCollidableWith( Collider collider, bool enable )
		{
			Physics.IgnoreCollision(gameObject.GetComponent<Collider>(), collider, !enable);
		}

        protected virtual void OnCollisionEnter(Collision collision)
        {
            if (CollisionEnter != null)
            {
                CollisionEnter(collision);
            }
        }

		protected virtual void OnTriggerEnter(Collider collider)
		{
			if (TriggerEnter != null)
			{
				TriggerEnter(collider);
			}
		}

		protected virtual void OnTriggerExit( Collider collider )
		{
			if( TriggerExit != null )
			{
				TriggerExit( collider );
			}
		}
    }
}
