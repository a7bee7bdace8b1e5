/*
 * Delegate shapes for loading a named file as text or bytes.
 */
using UnityEngine;
using Assets.Plugins.Scripts.Comlib;

namespace Assets.Plugins.Scripts.Util
{
    public delegate string LoadFile(string fileName);

    public delegate byte[] LoadFileByte(string fileName);
}
