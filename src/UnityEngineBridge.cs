/*
 * Hands the host's quit listener and persistent data path over to Application. The wrapper lambda
 * skips a null listener, so passing null installs a callback that does nothing.
 */
using System;
using UnityEngine;

namespace CYRARIX
{
    public class UnityEngineBridge 
    {
        public delegate void OnQuitToUE();

        public static void setCallbackOnQuitCSharp(OnQuitToUE listener)
        {
            Application.SetOnQuitListener(() => {
                if (listener != null) 
                {
                    listener();
                }
            });
        }
        
        public static void setPersistentDataPath(String path)
        {
            Application.SetPersistentDataPath(path);
        }
    }
}
