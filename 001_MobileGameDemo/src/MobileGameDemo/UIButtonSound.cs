using UnityEngine;

namespace MobileGameDemo
{
    /// <summary>
    /// Holds only a per-button sound type, which defaults to int.MaxValue.
    /// </summary>
    public class UIButtonSound : MonoBehaviour
    {
        /// <summary>
        /// Type of sound to be played when clicked.
        /// </summary>
        public int mForceOnClickSoundType = (int.MaxValue);
        
    }
}
