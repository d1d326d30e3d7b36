/*
 * Maps keys to callbacks and, each time its Update is called, runs the callback of every key
 * pressed down that frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

internal class InputController
{
    public void AddMethods(KeyCode code, Action action)
    {
        // Dictionary.Add throws if the key is already bound.
        bindingActions.Add(code, action);
    }

    public void Update()
    {
        foreach (KeyValuePair<KeyCode, Action> bindingAction in bindingActions)
        {
            if (Input.GetKeyDown(bindingAction.Key))
            {
                bindingAction.Value();
            }
        }
    }
    private Dictionary<KeyCode, Action> bindingActions = new Dictionary<KeyCode, Action>();
}
