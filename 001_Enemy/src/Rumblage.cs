/*
 * Serializable rumble settings; Rumble hands this whole object to the given PlayerMovement's
 * PlayRumblage.
 */
using System;
using UnityEngine;

[Serializable]
public class Rumblage
{
    public float lowFrequency = 1.0f;
    public float highFrequency = 1.0f;
    public float leftTrigger = 1.0f;
    public float rightTrigger = 1.0f;
    public int frames = 5;

    public void Rumble(PlayerMovement pm)
    {
        pm.PlayRumblage(this);
    }
}
