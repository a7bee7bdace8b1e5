/*
 * Builds the loading screen once, in its constructor: a new root object with a Canvas and four
 * widgets added through UIBuilder.Add. The methods then set the progress text and bar, show or
 * hide the centre label, and toggle the tip line, which starts with fixed text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Plugins.Scripts.Login
{
    /// <summary>
    /// 加载界面：进度条、进度文字、中间提示和小提示
    /// </summary>
    public class ApkLoading
    {
        private readonly Text _progressText;
        private readonly Slider _progressBar;
        private readonly Text _centerLabel;
        private readonly Text _noUseInfo;

        public ApkLoading()
        {
            // The references are kept in readonly fields, so each instance builds its own separate
            // root.
            GameObject root = new GameObject("ApkLoading");
            root.AddComponent<Canvas>();
            _progressText = UIBuilder.Add<Text>(root, "ProgressText");
            _progressBar = UIBuilder.Add<Slider>(root, "ProgressBar");
            _centerLabel = UIBuilder.Add<Text>(root, "CenterLabel");
            _noUseInfo = UIBuilder.Add<Text>(root, "NoUseInfo");
            _noUseInfo.text = "小提示：更新不影响已有的游戏数据";
        }

        public void ShowProgress(string text, float rate)
        {
            _progressText.text = text;
            // Slider clamps the value to its min and max, which default to 0 and 1, matching
            // DownTask's progress rate.
            _progressBar.value = rate;
        }

        public void SetNoUseInfoShow(bool show)
        {
            _noUseInfo.gameObject.SetActive(show);
        }

        public void ShowCenterLabel(string text)
        {
            // Setting text also reactivates the label after HideCenterLabel.
            _centerLabel.text = text;
            _centerLabel.gameObject.SetActive(true);
        }

        public void HideCenterLabel()
        {
            // Only deactivates it and keeps the old text.
            _centerLabel.gameObject.SetActive(false);
        }
    }
}
