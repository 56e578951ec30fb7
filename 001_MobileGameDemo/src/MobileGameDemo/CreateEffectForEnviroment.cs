/*
 * Passes requests to create or remove an effect, identified by prefab name, to whatever handlers
 * subscribed to its two events; the component itself creates or removes nothing.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class CreateEffectForEnviroment : MonoBehaviour
    {
        public delegate void CreateEffectEventDelegate(string effectPrefabName);
        public delegate void RemoveEffectEventDelegate(string effectPrefabName);

        private CreateEffectEventDelegate CreateEffectDelegate;
        private RemoveEffectEventDelegate RemoveEffectDelegate;

        public event CreateEffectEventDelegate CreateEffectEvent
        {
            add { CreateEffectDelegate += value; }
            remove { CreateEffectDelegate -= value; }
        }

		public event RemoveEffectEventDelegate RemoveEffectEvent
		{
			add { RemoveEffectDelegate += value; }
			remove { RemoveEffectDelegate -= value; }
		}

		/// <summary>
		/// Forwards the name unchanged; with no subscriber the call is silently dropped, so
		/// listeners must subscribe before the first request.
		/// </summary>
		public void creatEffect( string effectPrefabName )
        {
            if (CreateEffectDelegate != null)
            {
                CreateEffectDelegate( effectPrefabName );
            }
        }

        public void removeEffect( string effectPrefabName )
        {
            if( RemoveEffectDelegate != null )
            {
                RemoveEffectDelegate( effectPrefabName );
            }
        }
    }
}
