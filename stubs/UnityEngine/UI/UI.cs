// Stand-in for Unity's UI components (UnityEngine.UI) that the launcher's scripts use.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        public bool interactable { get; set; } = true;
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount { get; set; } = 1f;
    }
}
