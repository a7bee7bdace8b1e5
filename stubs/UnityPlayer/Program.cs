// Stand-in for the Unity player: the first scene holds one GameObject with Shell on it; the frames run
// until Application.Quit. The console is the screen, standard input the touch.
using Assets.Plugins.Scripts;
using UnityEngine;

new GameObject("Shell").AddComponent<Shell>();
Player.Run();
