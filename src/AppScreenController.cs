/*
 * Keeps one screen active at a time. On Awake it collects every AppScreen below it, inactive ones
 * included, into a map keyed by ScreenType, and then hides them all. EnterScreen hides all
 * screens, shows the requested one and calls Enter on each IEnter component under it, so screens
 * reset their buttons every time they are shown. It raises OnScreenChange first, but only when the
 * target differs from the current screen. Other components reach it through the Instance
 * singleton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elvanex.Launcher
{
    public class AppScreenController : SingletonBehaviour<AppScreenController>
    {
        public event Action OnScreenChange;

        private Dictionary<ScreenType, AppScreen> appScreenDictionary = new Dictionary<ScreenType, AppScreen>();

        private AppScreen currentScreen;
        public AppScreen CurrentScreen => currentScreen;

        private void Awake()
        {
            foreach (AppScreen screen in GetComponentsInChildren<AppScreen>(true))
            {
                ScreenType type = screen.ScreenType;

                // When two screens share a type, the first one found keeps the slot and the later
                // one is logged and ignored.
                if (appScreenDictionary.ContainsKey(type))
                {
                    Debug.LogError($"Duplicate key {type}. Suspects: {appScreenDictionary[type].gameObject.name} and {screen.gameObject.name}.");
                    continue;
                }

                appScreenDictionary.Add(type, screen);
            }

            DisableMenus();
        }

        private void DisableMenus()
        {
            foreach (AppScreen screen in appScreenDictionary.Values)
                screen.gameObject.SetActive(false);
        }

        public T EnterScreen<T>(ScreenType screenType) where T : Component
        {
            AppScreen screen = EnterScreen(screenType);

            T component = screen.GetComponent<T>();

            if (component == null)
            {
                throw new Exception($"Did not find component of type {typeof(T)} on screen {screen.name}");
            }

            return component;
        }

        public AppScreen EnterScreen(ScreenType appScreenType)
        {
            if (!appScreenDictionary.ContainsKey(appScreenType))
            {
                throw new Exception($"No screen of type {appScreenType} found.");
            }

            // Re-entering the same screen skips the event, so listeners such as ExceptionManager
            // keep their state across ReEnterScreen.
            if (currentScreen != appScreenDictionary[appScreenType])
            {
                OnScreenChange?.Invoke();
            }

            DisableMenus();

            currentScreen = appScreenDictionary[appScreenType];

            currentScreen.gameObject.SetActive(true);

            // Notifies components on which screen was entered
            foreach (IEnter enteringComponent in currentScreen.GetComponentsInChildren<IEnter>())
                enteringComponent.Enter();

            return currentScreen;
        }

        /// <summary>
        /// A screen must already have been entered, because currentScreen is null before the first
        /// EnterScreen call.
        /// </summary>
        public void ReEnterScreen()
        {
            EnterScreen(currentScreen.ScreenType);
        }
    }
}
