/*
 * Holds an inspector-editable list of GameObjects; the component has no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileGameDemo
{
    public class RandPositionForGuaJi : MonoBehaviour
    {
        public List<GameObject> mPositionObject = new List<GameObject>();

        public RandPositionForGuaJi()
        {

        }
    }
}
