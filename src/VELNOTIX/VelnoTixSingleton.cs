/*
 * Keeps one Unity component of type T on a GameObject that survives scene loads. Ins stays null
 * until GenerateObject creates the object and adds T. Later calls return the existing object and
 * ignore the name.
 */
using UnityEngine;

namespace VELNOTIX
{
	public class VelnoTixSingleton<T> : MonoBehaviour where T : Component
	{
		protected static T mInstance = null;
		public static T Ins
		{
			get { return mInstance; }
		}

        public static GameObject GenerateObject(string sName = "")
        {
            if (null == mInstance)
            {
                GameObject oObject = new GameObject(sName);
                mInstance = (T)oObject.AddComponent(typeof(T));
                DontDestroyOnLoad(oObject);
                return oObject;
            }

            return mInstance.gameObject;
        }
	}
}
