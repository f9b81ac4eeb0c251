/*
 * Calls methods and reads or writes properties, looking the type up by name through reflection.
 * TryGetType resolves the name, first with Type.GetType and then by scanning every loaded
 * assembly, and caches each hit. Invoke, GetProperty and SetProperty all resolve through it, and
 * the static variants pass a null target. Failures are logged rather than thrown, and methods that
 * return a value give null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CYRARIX
{
    /**
     * 反射帮助工具，通过类名调用方法或读写属性
     */
    public class FNPCRefUtil
    {

        /// <summary>
        /// Only successful lookups are cached, so an unknown name repeats the full assembly scan on
        /// every call.
        /// </summary>
        private static Dictionary<string, Type> classFullNameTypeDic = new Dictionary<string, Type>();

        /**
         * 类名转换为Type
         */
        public static Type TryGetType(string classFullName)
        {
            if (string.IsNullOrEmpty(classFullName))
            {
                return null;
            }
            if (classFullNameTypeDic.ContainsKey(classFullName))
            {
                return classFullNameTypeDic[classFullName];
            }
            // Type.GetType with a name that isn't assembly-qualified searches only the calling
            // assembly and mscorlib, hence the scan; the first assembly that knows the name wins.
            Type type = Type.GetType(classFullName);
            if (type == null)
            {
                try
                {
                    Assembly[] assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly assembly in assemblyArray)
                    {
                        type = assembly.GetType(classFullName);
                        if (type != null)
                        {
                            break;
                        }
                    }
                } catch (Exception e)
                {
                    FNPCLog.Log("" + e.GetType()?.ToString() + FNPCDD.DD("Ixn") + e.Message);
                }
            }
            if (type != null)
            {
                classFullNameTypeDic[classFullName] = type;
            }
            return type;
        }

        /**
         * 调用静态方法
         */
        public static System.Object InvokeStatic(string classFullName, string methodName, object[] parameters)
        { 
            return Invoke(null, classFullName, methodName, parameters);
        }

        /**
         * 调用非静态方法
         */
        public static System.Object Invoke(object obj, string classFullName, string methodName, object[] parameters)
        {
            Type type = TryGetType(classFullName);
            MethodInfo methodInfo = null;
            try
            {
                // GetMethod by name alone considers public methods and throws
                // AmbiguousMatchException for overloads, which ends in the catch below.
                methodInfo = type.GetMethod(methodName);
                // If nothing is found, up to five base types are searched, stopping early when the
                // hierarchy runs out.
                for (int i = 5; methodInfo == null && i > 0; i--)
                {
                    type = type.BaseType;
                    if (type == null)
                    {
                        break;
                    }
                    methodInfo = type.GetMethod(methodName);
                }
                if (methodInfo == null)
                {
                    FNPCLog.Error("" + classFullName + FNPCDD.DD("IE") + methodName);
                }
                return methodInfo.Invoke(obj, parameters);
            }
            catch (Exception e)
            {
                // An unresolved type, a missing or ambiguous method, bad arguments, or an
                // exception from the invoked method all end here, and the call yields null.
                FNPCLog.Error(FNPCDD.DD("bLd2bVJVOLhiqV74YWShb8OXOLPXbokE") + classFullName + FNPCDD.DD("IxSCFaSh3Mn") + type + FNPCDD.DD("IxS2YajkUwAsOn") + methodInfo + FNPCDD.DD("IxShb8OsOn") + e.ToString() + FNPCDD.DD("xE") + e.StackTrace);
                // When the type couldn't be resolved, the full names of all loaded assemblies are
                // logged with a running index.
                if (type == null)
                {
                    int i = 0;
                    FNPCLog.Error("");
                    Assembly[] assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly assembly in assemblyArray)
                    {
                        FNPCLog.Error(i++ + FNPCDD.DD("3Mn") + assembly.FullName);
                    }
                }
            }
            return null;
        }

        /**
         * 获取静态属性值
         */
        public static System.Object GetPropertyStatic(string classFullName, string propertyName)
        {
            return GetProperty(null, classFullName, propertyName);
        }

        /**
         * 获取非静态属性值
         */
        public static System.Object GetProperty(object obj, string classFullName, string propertyName)
        {
            Type type = TryGetType(classFullName);
            try
            {
                // A null type or missing property throws and is logged; the null returned then
                // looks the same as a property whose value is null.
                return type.GetProperty(propertyName).GetValue(obj, null);
            } catch(Exception e)
            {
                FNPCLog.Error("" + e.ToString() + FNPCDD.DD("xE") + e.StackTrace);
                return null;
            }
        }

        /*
         * 设置非静态属性值
         */
        public static void SetProperty(object obj, string classFullName, string propertyName, System.Object val)
        {
            Type type = TryGetType(classFullName);
            // Unlike GetProperty, an unresolved type is checked up front and logged without
            // raising an exception.
            if (type == null)
            {
                FNPCLog.Error("" + classFullName);
                return;
            }
            try
            {
                // The property must be public and writable, and val must fit its type; otherwise
                // the exception is logged and nothing is set.
                type.GetProperty(propertyName).SetValue(obj, val, null);
            } catch(Exception e)
            {
                FNPCLog.Error("" + e.ToString() + FNPCDD.DD("xE") + e.StackTrace);
            }
        }
    }

}
