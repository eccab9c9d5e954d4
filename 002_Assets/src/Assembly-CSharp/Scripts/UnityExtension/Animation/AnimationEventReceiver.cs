/*
 * Receives animation events by method name and forwards each to the delegate registered for its
 * parameter type: string, int, float or Unity object. Each entry point does nothing when no
 * handler is registered. Handlers are added and removed per type through the matching
 * RegisterEvent and UnregisterEvent overloads.
 */
using System;
using UnityEngine;

public class AnimationEventReceiver : MonoBehaviour
{
    private Action<int> intEvent;
    private Action<float> floatEvent;
    private Action<string> stringEvent;
    private Action<UnityEngine.Object> objEvent;

    public void StringParameter(string parameter)
    {
        if (stringEvent != null)
            stringEvent(parameter);
    }

    public void IntParameter(int parameter)
    {
        if (intEvent != null)
            intEvent(parameter);
    }


    public void FloatParameter(float parameter)
    {
        if (floatEvent != null)
            floatEvent(parameter);
    }

    public void ObjectParameter(UnityEngine.Object parameter)
    {
        if (objEvent != null)
            objEvent(parameter);
    }

    /// <summary>
    /// Removing before adding means registering the same handler twice still leaves a single copy,
    /// so it is invoked once per event.
    /// </summary>
    public void RegisterEvent(Action<int> action)
    {
        intEvent -= action;
        intEvent += action;        
    }

    public void UnregisterEvent(Action<int> action)
    {
        intEvent -= action;        
    }

    public void RegisterEvent(Action<float> action)
    {
        floatEvent -= action;
        floatEvent += action;
    }

    public void UnregisterEvent(Action<float> action)
    {
        floatEvent -= action;
    }

    public void RegisterEvent(Action<string> action)
    {
        stringEvent -= action;
        stringEvent += action;
    }

    public void UnregisterEvent(Action<string> action)
    {
        stringEvent -= action;
    }

    public void RegisterEvent(Action<UnityEngine.Object> action)
    {
        objEvent -= action;
        objEvent += action;
    }

    public void UnregisterEvent(Action<UnityEngine.Object> action)
    {
        objEvent -= action;
    }
}
