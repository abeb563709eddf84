/*
 * Wraps Unity's Debug.Log, LogWarning and LogError in static helpers that add a bracketed tag or a
 * "[Print]" prefix, pass a GameObject as the log context, or format argument lists. Print and
 * Debug write to the normal log, Warning to the warning log and Error to the error log. The Output
 * family joins a params array into one line through the two private string builders.
 */
using System;
using System.Text;
using UnityEngine;

public class SLog
{
    /// <summary>
    /// Message prefixes that end in a colon and a space, so a key or name can be appended directly.
    /// </summary>
    public const string Key_Not_Found = "key not exists : ";

    public const string GameObject_Not_Found = "gameobject not found : ";

    public const string Component_Not_Found = "component not found : ";

    public const string Resource_Not_Found = "resource not found : ";

    public const string Element_Exists = "element exists : ";

    //默认打印
    public static void Print(string msg)
    {
        UnityEngine.Debug.Log("[Print] " + msg);
    }


    public static void Print(GameObject obj, string msg)
    {
        UnityEngine.Debug.Log("[Print] " + msg, obj);
    }

    //调试信息
    public static void Debug(string tag, string msg)
    {
        UnityEngine.Debug.Log("[" + tag + "]  " + msg);
    }

    public static void Debug(GameObject obj, string msg)
    {
        UnityEngine.Debug.Log(msg, obj);
    }

    //可能是coder导致的异常信息
    public static void Warning(string tag, string msg)
    {
        UnityEngine.Debug.LogWarning("[" + tag + "] " + msg);
    }

    /// <summary>
    /// A call with exactly two strings binds to the tag overload above, not this one; the format
    /// string may only reference indexes present in objs, or string.Format throws.
    /// </summary>
    public static void Warning(string output, params System.Object[] objs)
    {
        UnityEngine.Debug.LogWarning(string.Format(output, objs));
    }

    public static void Warning(GameObject obj, string msg)
    {
        UnityEngine.Debug.LogWarning(msg, obj);
    }

    //一定是coder导致的异常信息
    public static void Error(string tag, string msg)
    {
        UnityEngine.Debug.LogError("[" + tag + "] " + msg);
    }

    public static void Error(GameObject obj, string msg)
    {
        UnityEngine.Debug.LogError(msg, obj);
    }

    public static void Error(string output, params System.Object[] objs)
    {
        UnityEngine.Debug.LogError(string.Format(output, objs));
    }

    /// <summary>
    /// Labels each argument with its index and adds a trailing comma, e.g. ("a", 5) gives
    /// "[0]a,[1]5,"; an empty array gives an empty string.
    /// </summary>
    static string args_2_string(params System.Object[] args)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < args.Length; ++i)
        {
            sb.Append('[').Append(i).Append(']');
            sb.Append(args[i]);
            sb.Append(',');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Works like args_2_string, but the labels come from keys by position; keys must be at least
    /// as long as args or indexing throws, and extra keys are ignored.
    /// </summary>
    static string args_2_string_keys(string[] keys, params System.Object[] args)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < args.Length; ++i)
        {
            sb.Append('[').Append(keys[i]).Append(']');
            sb.Append(args[i]);
            sb.Append(',');
        }
        return sb.ToString();
    }

    public static void Output(params System.Object[] args)
    {
        UnityEngine.Debug.Log(SLog.args_2_string(args));
    }

    public static void OutputKeys(string[] keys, params System.Object[] args)
    {
        UnityEngine.Debug.Log(SLog.args_2_string_keys(keys, args));
    }

    public static void DebugOutput(string tag, params System.Object[] args)
    {
        UnityEngine.Debug.Log("[" + tag + "] " + SLog.args_2_string(args));
    }

    public static void DebugOutput(GameObject obj, params System.Object[] args)
    {
        UnityEngine.Debug.Log(SLog.args_2_string(args), obj);
    }
}
