/*
 * Reflection helpers for copying fields between two objects of the same exact type, reading and
 * writing a public field by name, and finding a type by name in an assembly. SDeepCopyUtils uses
 * the two copy methods for its per-element copies.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace SYDENOR
{
    public static class SReflectUtils
    {
        private const string TAG = "SReflectUtils";
        public static T CreateInstance<T>()
        {
            return (T)Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// Copies only public instance fields that carry FieldCopyMark, matched by exact attribute
        /// type. The runtime types must match exactly, so a subclass instance is refused with a
        /// logged error and target is left unchanged. Values are assigned, so reference fields end
        /// up shared.
        /// </summary>
        public static void CopyFields(object obj, object target)
        {
            Type type = obj.GetType();
            if (target.GetType() != type)
            {
                SLog.Error(TAG, "target and obj different type " + type + " / " + target.GetType());
                return;
            }

            // Type.GetFields() with no flags returns only public fields, so private fields are
            // never copied even when marked.
            FieldInfo[] fieldInfos = type.GetFields();
            foreach (var fi in fieldInfos)
            {
                var attribs = fi.GetCustomAttributes(true);
                bool copy = false;
                for (int i = 0; i < attribs.Length; i++)
                {
                    if (attribs[i].GetType() == typeof(FieldCopyMark))
                    {
                        copy = true;
                        break;
                    }
                }

                if (copy && !fi.IsStatic)
                {
                    object o = fi.GetValue(obj);
                    fi.SetValue(target, o);
                }
            }
        }

        /// <summary>
        /// Uses the same type check as CopyFields, then copies every public instance field value
        /// from obj to target.
        /// </summary>
        public static void CopyPublicFields(object obj, object target)
        {
            Type type = obj.GetType();
            if (target.GetType() != type)
            {
                SLog.Error(TAG, "target and obj different type " + type + " / " + target.GetType());
                return;
            }

            FieldInfo[] fieldInfos = type.GetFields();
            foreach (var fi in fieldInfos)
            {
                if (!fi.IsStatic && fi.IsPublic)
                {
                    object o = fi.GetValue(obj);
                    fi.SetValue(target, o);
                }
            }
        }

        /// <summary>
        /// Looks up a public field by its exact, case-sensitive name. A missing field logs an error
        /// and returns default(T), while a value that is not a T throws InvalidCastException.
        /// </summary>
        public static T GetField<T>(object obj, string fieldName)
        {
            FieldInfo fieldInfo = obj.GetType().GetField(fieldName);
            if (fieldInfo == null)
            {
                SLog.Error(TAG, "not find field : " + fieldName);
                return default(T);
            }

            return (T)fieldInfo.GetValue(obj);
        }

        public static void SetField<T>(object obj, string fieldName, T value)
        {
            FieldInfo fieldInfo = obj.GetType().GetField(fieldName);
            if (fieldInfo == null)
            {
                SLog.Error(TAG, "not find field : " + fieldName);
                return;
            }

            // SetValue throws ArgumentException when value does not fit the field's type.
            fieldInfo.SetValue(obj, value);
        }

        /// <summary>
        /// Find the Type by the name of the assembly provided in Type.
        /// </summary>
        /// <param name="assembly_name">Assembly_name.</param>
        /// <param name="type_name">Type_name.</param>
        public static Type GetTypeFromAssembly(string assembly_name,string type_name)
        {
            // Assembly.Load throws when the assembly cannot be found. GetType returns null for an
            // unknown type name, which must include the namespace.
            Assembly assembly =  Assembly.Load(assembly_name);
            return assembly.GetType(type_name);
        }

        public static Type GetUnityType(string typeName)
        {
            Assembly assembly = Assembly.Load("UnityEngine.CoreModule");
            return assembly.GetType(typeName);
        }

        public static Type GetUnityUIType(string typeName)
        {
            // Searches the assembly that defines Canvas.
            return typeof(Canvas).Assembly.GetType(typeName);
        }

        public static Type GetCustomType(string typeName)
        {
            // Assembly-CSharp is the assembly Unity builds for project scripts that sit outside
            // any assembly definition.
            return GetCustomType("Assembly-CSharp", typeName);
        }

        public static Type GetCustomType(string assemblyName, string typeName)
        {
            Assembly assembly = Assembly.Load(assemblyName);
            return assembly.GetType(typeName);
        }


    }
}
