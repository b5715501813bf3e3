/*
 * Rotates its transform every frame by spin degrees per second on each axis.
 */
using UnityEngine;

namespace Elvanex.Launcher
{
    public class Spin : MonoBehaviour
    {
        [SerializeField] private Vector3 spin;

        private void Update()
        {
            transform.Rotate(spin * Time.deltaTime);
        }
    }
}
