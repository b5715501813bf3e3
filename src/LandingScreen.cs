/*
 * On each entry this refreshes the alpha build panel unconditionally, and the prototypes panel
 * according to the signed-in user's Patreon prototype access.
 */
using UnityEngine;

namespace Elvanex.Launcher
{
    public class LandingScreen : MonoBehaviour, IEnter
    {
        [SerializeField] private UILocalBuild alpha;
        [SerializeField] private UILocalBuild prototypes;

        public void Enter()
        {
            alpha.Initialize(true);
            prototypes.Initialize(FirebaseAuthManager.Instance.PatreonResult.HasPrototypeAccess);
        }
    }
}
