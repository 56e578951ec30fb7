// Stand-in for the game client (client.dll), the game itself, which this repository does not hold:
// the launcher adds its GameManager to the object GameManager, and it logs that the client started.
using UnityEngine;

namespace MobileGameDemo
{
    public class GameManager : MonoBehaviour
    {
        private void Start()
        {
            Debug.Log("[Client] the game client started");
        }
    }
}
