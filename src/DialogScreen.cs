/*
 * A generic dialog with a title, body text and one button. Initialize fills the texts, sets the
 * button label through its child text component and stores the action to run. The click listener
 * is added once in Awake and runs whatever action was stored last, so a later Initialize replaces
 * the callback and a click before any Initialize does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Elvanex.Launcher
{
    public class DialogScreen : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI title;
        [SerializeField] private TMPro.TextMeshProUGUI content;
        [SerializeField] private Button button;

        private Action continueAction;

        private void Awake()
        {
            button.onClick.AddListener(() => OnContinue());
        }

        private void OnContinue()
        {
            continueAction?.Invoke();
        }

        public void Initialize(string title, string content, string continueText, Action onContinue)
        {
            this.continueAction = onContinue;
            this.title.text = title;
            this.content.text = content;
            this.button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = continueText;
        }
    }
}
