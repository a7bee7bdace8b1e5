/*
 * Builds a hidden dialog with a message and two buttons. Show fills the text, labels each button
 * and wires its callback, then activates the dialog. A button with a null label stays hidden, so
 * the three-argument Show gives a one-button alert.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Plugins.Scripts.Login
{
    /// <summary>
    /// 系统提示框，点击按钮先关闭提示框再执行回调
    /// </summary>
    public class SystemAlert
    {
        private readonly GameObject _root;
        private readonly Text _msg;
        private readonly Button _okBtn;
        private readonly Button _cancelBtn;

        public SystemAlert()
        {
            _root = new GameObject("SystemAlert");
            _root.AddComponent<Canvas>();
            _msg = UIBuilder.Add<Text>(_root, "AlertMsg");
            _okBtn = UIBuilder.AddButton(_root, "OkBtn");
            _cancelBtn = UIBuilder.AddButton(_root, "CancelBtn");
            // Stays hidden until the first Show.
            _root.SetActive(false);
        }

        public void Show(string msg, Action ok, Action cancel, string okText, string cancelText)
        {
            _msg.text = msg;
            SetButton(_okBtn, okText, ok);
            SetButton(_cancelBtn, cancelText, cancel);
            _root.SetActive(true);
        }

        public void Show(string msg, Action ok, string okText)
        {
            // A null cancel label hides the cancel button.
            Show(msg, ok, null, okText, null);
        }

        public void Hide()
        {
            _root.SetActive(false);
        }

        private void SetButton(Button button, string label, Action action)
        {
            // A null label hides the button; its text is still set to null.
            button.gameObject.SetActive(label != null);
            button.GetComponent<Text>().text = label;
            // Without this, each Show would add another listener, and one click would run the
            // callbacks of earlier alerts too.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate
            {
                // Hiding first lets the callback call Show again to open a new alert without it
                // being hidden at once.
                Hide();
                if (action != null)
                {
                    action();
                }
            });
        }
    }
}
