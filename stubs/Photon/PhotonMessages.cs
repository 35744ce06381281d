// Stand-in for PUN's message delivery: callbacks sent by name to every MonoBehaviour, and RPCs to the [PunRPC] methods of a view's GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class PhotonMessages
{
    private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();
    private static readonly Dictionary<string, MethodInfo[]> rpcCache = new Dictionary<string, MethodInfo[]>();

    /// <summary>Sends a parameterless callback to every MonoBehaviour of the active GameObjects.</summary>
    internal static void Broadcast(string methodName)
    {
        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            Send(behaviour, methodName, null, false);
    }

    /// <summary>Sends a one-argument callback to every MonoBehaviour of the active GameObjects.</summary>
    internal static void Broadcast(string methodName, object argument)
    {
        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            Send(behaviour, methodName, argument, true);
    }

    /// <summary>Sends a one-argument message to the MonoBehaviours of one GameObject.</summary>
    internal static void SendTo(GameObject target, string methodName, object argument)
    {
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            Send(behaviour, methodName, argument, true);
    }

    private static void Send(MonoBehaviour behaviour, string methodName, object argument, bool hasArgument)
    {
        if (behaviour == null)
            return;

        MethodInfo method = FindMessage(behaviour.GetType(), methodName, hasArgument);
        if (method == null)
            return;

        object[] args = method.GetParameters().Length == 0 ? null : new[] { argument };
        try
        {
            object result = method.Invoke(behaviour, args);
            if (result is IEnumerator routine)
                behaviour.StartCoroutine(routine);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
    }

    /// <summary>The most derived method of that name taking no parameter or (when given) one.</summary>
    private static MethodInfo FindMessage(Type type, string methodName, bool hasArgument)
    {
        string key = type.AssemblyQualifiedName + ":" + methodName + ":" + hasArgument;
        MethodInfo found;
        if (messageCache.TryGetValue(key, out found))
            return found;

        for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(Declared))
            {
                int count = m.GetParameters().Length;
                if (m.Name == methodName && !m.IsGenericMethodDefinition && (count == 0 || (hasArgument && count == 1)))
                {
                    found = m;
                    break;
                }
            }
        }

        messageCache[key] = found;
        return found;
    }

    /// <summary>
    /// Calls every [PunRPC] method of that name, on each MonoBehaviour of the view's GameObject, whose parameters take the
    /// arguments (ints go into enum parameters), with a trailing PhotonMessageInfo if it has one. IEnumerator ones start as
    /// coroutines. An exception thrown by the method reaches the caller when inline, else it is logged.
    /// </summary>
    internal static void ExecuteRpc(PhotonView view, string methodName, object[] arguments, PhotonPlayer sender, bool inline)
    {
        if (view == null)
            return;

        // The info here carries the server time at which the call runs, unlike PUN, which stamps
        // it with the send time that travels in the RPC event.
        var info = new PhotonMessageInfo(sender, PhotonNetwork.ServerTimestamp, view);
        int named = 0;
        int called = 0;

        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
        {
            if (behaviour == null)
                continue;

            foreach (MethodInfo method in RpcMethods(behaviour.GetType(), methodName))
            {
                named++;
                object[] callArguments = Match(method, arguments, info);
                if (callArguments == null)
                    continue;

                called++;
                object result;
                try
                {
                    result = method.Invoke(behaviour, callArguments);
                }
                catch (TargetInvocationException e)
                {
                    if (!inline)
                    {
                        Debug.LogException(e.InnerException ?? e);
                        continue;
                    }
                    ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                    throw;
                }

                if (result is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            }
        }

        if (named == 0)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + TypeNames(arguments));
        else if (called == 0)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" that takes " + arguments.Length + " argument(s): " + TypeNames(arguments));
    }

    private static MethodInfo[] RpcMethods(Type type, string methodName)
    {
        string key = type.AssemblyQualifiedName + ":" + methodName;
        MethodInfo[] found;
        if (rpcCache.TryGetValue(key, out found))
            return found;

        var list = new List<MethodInfo>();
        foreach (MethodInfo m in type.GetMethods(All))
        {
            if (m.Name == methodName && Attribute.IsDefined(m, typeof(PunRPC), true))
                list.Add(m);
        }

        found = list.ToArray();
        rpcCache[key] = found;
        return found;
    }

    /// <summary>The arguments for the method's parameters, or null when they do not fit.</summary>
    private static object[] Match(MethodInfo method, object[] arguments, PhotonMessageInfo info)
    {
        ParameterInfo[] parameters = method.GetParameters();
        bool withInfo = parameters.Length == arguments.Length + 1 && parameters[parameters.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        if (parameters.Length != arguments.Length && !withInfo)
            return null;

        var result = new object[parameters.Length];
        for (int i = 0; i < arguments.Length; i++)
        {
            Type parameterType = parameters[i].ParameterType;
            object argument = arguments[i];
            if (argument == null || parameterType.IsInstanceOfType(argument))
                result[i] = argument;
            else if (parameterType.IsEnum && Enum.GetUnderlyingType(parameterType) == argument.GetType())
                result[i] = Enum.ToObject(parameterType, argument);
            else
                return null;
        }

        if (withInfo)
            result[parameters.Length - 1] = info;
        return result;
    }

    /// <summary>Calls OnPhotonSerializeView(stream, info) on each MonoBehaviour of the view's GameObject that has it.</summary>
    internal static void Serialize(PhotonView view, PhotonStream stream, PhotonMessageInfo info)
    {
        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
        {
            if (behaviour == null)
                continue;

            MethodInfo method = FindSerialize(behaviour.GetType());
            if (method == null)
                continue;

            try
            {
                method.Invoke(behaviour, new object[] { stream, info });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    /// <summary>The most derived OnPhotonSerializeView(PhotonStream, PhotonMessageInfo), or null.</summary>
    private static MethodInfo FindSerialize(Type type)
    {
        string key = type.AssemblyQualifiedName + ":OnPhotonSerializeView";
        MethodInfo found;
        if (messageCache.TryGetValue(key, out found))
            return found;

        for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(Declared))
            {
                ParameterInfo[] parameters = m.GetParameters();
                if (m.Name == "OnPhotonSerializeView" && parameters.Length == 2
                    && parameters[0].ParameterType == typeof(PhotonStream) && parameters[1].ParameterType == typeof(PhotonMessageInfo))
                {
                    found = m;
                    break;
                }
            }
        }

        messageCache[key] = found;
        return found;
    }

    private static string TypeNames(object[] arguments)
    {
        var names = new List<string>();
        foreach (object argument in arguments)
            names.Add(argument == null ? "null" : argument.GetType().Name);
        return string.Join(", ", names);
    }
}
