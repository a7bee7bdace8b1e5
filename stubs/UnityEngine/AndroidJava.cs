// Stand-in for the Android device behind Unity's JNI classes: each call is printed and answered with the
// default of the asked type (an empty string for strings, a new object for objects).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string _name;

        public AndroidJavaObject(string className, params object[] args)
        {
            // The arguments are ignored here; Unity constructs a Java object with them.
            _name = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Answer<object>(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>(fieldName, null);
        }

        /// <summary>
        /// Frees nothing here, whereas Unity's Dispose releases the Java reference.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString()
        {
            return _name;
        }

        private T Answer<T>(string member, object[] args)
        {
            Console.WriteLine("[device] " + _name + "." + member + (args == null ? "" : "(" + string.Join(", ", args) + ")"));
            if (typeof(T) == typeof(string))
            {
                return (T)(object)string.Empty;
            }
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(member);
            }
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
