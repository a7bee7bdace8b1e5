/*
 * Keeps its game object alive across scene loads; on start it removes _tip and sets _camera to
 * depth-only clearing when each is set, then adds Main.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Plugins.Scripts
{

  class Shell : MonoBehaviour
  {
    private GameObject _tip;
    private Camera _camera;
    void Awake()
    {
      DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
      StartGame();
    }

    void StartGame()
    {
      if (_tip)
      {
        Destroy(_tip);
      }

      if (_camera)
      {
        _camera.clearFlags = CameraClearFlags.Depth;
      }

      gameObject.AddComponent<Main>();
    }
  }
}
