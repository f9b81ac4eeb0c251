// Stand-in for the game engine (Unity): the Preserve attribute that keeps members from being stripped.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
