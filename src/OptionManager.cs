using UnityEngine;
using UnityEngine.UI;

namespace ShadowPlay
{
    public class OptionManager : MonoBehaviour
    {
        // The button that Escape presses.
        private Button cancelButton;

        public void SetCancelButton(GameObject button)
        {
            cancelButton = button.GetComponent<Button>();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && cancelButton != null)
                cancelButton.onClick.Invoke();
        }

        public void OnAnyButtonClicked()
        {
            SoundPlayer.PlaySFX(SFX.ButtonClick);
        }

        // Called by the option screen's language buttons with a file name in Languages/, e.g.
        // "English" or "Korean".
        public void OnLanguageButtonClicked(string language)
        {
            Util.LanguageManager.SetLanguage(language);
            EventManager.PostNotification(EventType.LanguageChange, this);
        }
    }
}
