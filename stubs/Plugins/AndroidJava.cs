// Stand-in for AndroidJavaClass/AndroidJavaObject: the Android device and its SDKs; logs each call and answers as an unpaid device.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;

public class AndroidJavaObject : IDisposable
{
    protected readonly string className;

    internal AndroidJavaObject(string className) => this.className = className;

    public void Call(string methodName, params object[] args)
    {
        Log(methodName, args);
        if (methodName == "Pay")
            SendToPayLater("_onFailure", "not paid");
    }

    public T Call<T>(string methodName, params object[] args)
    {
        Log(methodName, args);
        return Answer<T>(methodName);
    }

    public T Get<T>(string fieldName)
    {
        Log(fieldName, null);
        return fieldName == "versionCode" && typeof(T) == typeof(int) ? (T)(object)1 : Answer<T>(fieldName);
    }

    public void Dispose() { }

    protected void Log(string member, object[] args) =>
        Debug.Log("[Android] " + className + "." + member
            + (args == null ? "" : "(" + string.Join(", ", args.Select(a => a is string s ? "\"" + s + "\"" : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))) + ")"));

    // Objects come back as new device objects named after the member (the activity, its package
    // manager, the package info); strings as ""; anything else as default (IsCanRate false).
    protected static T Answer<T>(string member)
    {
        if (typeof(T) == typeof(AndroidJavaObject))
            return (T)(object)new AndroidJavaObject(member);
        if (typeof(T) == typeof(string))
            return (T)(object)"";
        return default(T);
    }

    // The device answers by message on a later frame, to the object that holds the Pay component.
    private static void SendToPayLater(string method, string arg)
    {
        int frame = Time.frameCount;
        Action deliver = null;
        deliver = () =>
        {
            if (Time.frameCount <= frame)
                return;
            Engine.FixedStep -= deliver;
            var target = Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy
                && go.GetComponents<MonoBehaviour>().Any(c => c.GetType().Name == "Pay"));
            if (target == null)
                Debug.LogWarning("[Android] no active object with a Pay component for " + method);
            else
                target.SendMessage(method, arg);
        };
        Engine.FixedStep += deliver;
    }
}

public class AndroidJavaClass : AndroidJavaObject
{
    /// <summary>The SDK's online parameters, which GetParamOf answers (the player's --param KEY=VALUE); "" for any other key.</summary>
    public static readonly Dictionary<string, string> onlineParams = new Dictionary<string, string>();

    public AndroidJavaClass(string className) : base(className) { }

    public void CallStatic(string methodName, params object[] args) => Log(methodName, args);

    public T CallStatic<T>(string methodName, params object[] args)
    {
        Log(methodName, args);
        if (methodName == "GetParamOf")
            return (T)(object)(onlineParams.TryGetValue((string)args[0], out string value) ? value : "");
        return Answer<T>(methodName);
    }

    public T GetStatic<T>(string fieldName)
    {
        Log(fieldName, null);
        return Answer<T>(fieldName);
    }
}
