/*
 * Serializable event holding start and end times in milliseconds, a velocity byte and playfield
 * settings.
 */
using System.Xml.Serialization;
using System;
using UnityEngine;

[System.Serializable]
public class PlayFieldEvent
{
    public PlayFieldEvent() { }
    
    public int startTimeMS;
    public int endTimeMS;

    public byte velocity;
 
    [SerializeField]
    public PlayfieldSettings theSettings;
}
