/*
 * Creates one T for each closed type on the first read of Instance; in Lazy's default mode only
 * one thread constructs it.
 */
using System;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// 单例
    /// </summary>
    public class Single<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }
}
