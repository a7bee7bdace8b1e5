/*
 * Add creates a named GameObject under the given parent and returns a new component of the asked
 * type on it; AddButton also puts a Text on the button's own object to carry its label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Plugins.Scripts.Login
{
    /// <summary>
    /// 用代码创建界面元素
    /// </summary>
    public static class UIBuilder
    {
        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        public static Button AddButton(GameObject parent, string name)
        {
            Button button = Add<Button>(parent, name);
            button.gameObject.AddComponent<Text>();
            return button;
        }
    }
}
