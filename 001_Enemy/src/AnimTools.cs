/*
 * Animator extension helpers: an exact-name check for a controller parameter, and a quoted,
 * comma-separated list of all parameter names for log messages.
 */
using UnityEngine;

public static class AnimTools
{
    public static bool ContainsParam(this Animator _Anim, string _ParamName)
    {
        foreach (AnimatorControllerParameter param in _Anim.parameters)
        {
            if (param.name == _ParamName) 
                return true;
        }
        return false;
    }
    
    
    public static string ListAttributes(this Animator _Anim)
    {
        string list = string.Empty;
        foreach (AnimatorControllerParameter param in _Anim.parameters)
        {
            list += "'" + param.name + "', ";
        }
        // With parameters A and B this yields 'A', 'B'; with none, Max keeps the cut at zero and
        // the list is empty.
        return string.Format("Available attributes: {0}", list.Substring(0, Mathf.Max(0, list.Length - 2))); // -2 removes final ', ' for prettiness
    }
}
