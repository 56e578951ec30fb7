/*
 * Relays Unity's trigger callbacks for this object's collider to subscribers, so other code can
 * react to enter, stay and exit without adding its own MonoBehaviour to the object. Each public
 * event adds to or removes from a private delegate. The matching OnTrigger method invokes that
 * delegate with the other collider, but only when something is subscribed.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class RegionTriggerScripts : MonoBehaviour
    {
        public delegate void TriggerEventDelegate(Collider collider);

        private TriggerEventDelegate TriggerEnter;
        private TriggerEventDelegate TriggerStay;
        private TriggerEventDelegate TriggerExit;

        public event TriggerEventDelegate TriggerEnterEvent
        {
            add
            {
                this.TriggerEnter += value;
            }
            remove
            {
                this.TriggerEnter -= value;
            }
        }

        public event TriggerEventDelegate TriggerStayEvent
        {
            add
            {
                this.TriggerStay += value;
            }
            remove
            {
                this.TriggerStay -= value;
            }
        }

        public event TriggerEventDelegate TriggerExitEvent
        {
            add
            {
                this.TriggerExit += value;
            }
            remove
            {
                this.TriggerExit -= value;
            }
        }

        /// <summary>
        /// Unity calls these when a trigger overlap begins, continues or ends. With no subscriber
        /// they do nothing.
        /// </summary>
        protected void OnTriggerEnter(Collider collider)
        {
            if (null != this.TriggerEnter)
            {
                this.TriggerEnter(collider);
            }
        }

        protected void OnTriggerExit(Collider collider)
        {
            if (null != this.TriggerExit)
            {
                this.TriggerExit(collider);
            }
        }

        protected void OnTriggerStay(Collider collider)
        {
            if (null != this.TriggerStay)
            {
                this.TriggerStay(collider);
            }
        }
    }
}
