/*
 * Shows one error message at a time in a shared label, fed by callers and by FirebaseAuthManager's
 * OnException event. The label clears after five seconds or on a screen change.
 */
using System.Collections;
using UnityEngine;

namespace Elvanex.Launcher
{
    public class ExceptionManager : SingletonBehaviour<ExceptionManager>
    {
        [SerializeField] private TMPro.TextMeshProUGUI text;

        private void Awake()
        {
            ClearText();
            FirebaseAuthManager.Instance.OnException += (error) => ShowException(error.ToString());
            AppScreenController.Instance.OnScreenChange += () => ClearText();
        }

        public void ShowException(string content)
        {
            // Stopping the previous timer lets a new message replace the old one without the old
            // timer clearing it early.
            StopAllCoroutines();
            StartCoroutine(ShowExceptionOnTimer(content));
        }

        private IEnumerator ShowExceptionOnTimer(string content)
        {
            ClearText();

            yield return new WaitForSeconds(0.1f);

            text.text = content;

            // Re-entering reruns the screen's Enter, which re-enables buttons that were disabled
            // on click. It raises no OnScreenChange, so the text stays.
            AppScreenController.Instance.ReEnterScreen();

            yield return new WaitForSeconds(5f);

            ClearText();
        }

        private void ClearText()
        {
            text.text = "";
        }
    }
}
