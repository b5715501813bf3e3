/*
 * Tags a screen object with the ScreenType that AppScreenController registers it under.
 */
using UnityEngine;

namespace Elvanex.Launcher
{
    public class AppScreen : MonoBehaviour
    {
        [SerializeField] private ScreenType screenType;

        public ScreenType ScreenType => screenType;
    }
}
