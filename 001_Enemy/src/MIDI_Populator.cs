using UnityEngine;

[AddComponentMenu("Scripts/ZenraVik/Ribbons/MIDI_Populator")]
public class MIDI_Populator : MonoBehaviour
{
    public string layoutMIDIFile;
    public MIDIParserEngine.MIDIParser ribbonMIDI = null;

    /// <summary>
    /// Both tolerances are expressed as bar fractions so they scale with the tempo.
    /// </summary>
    public MIDITools.EBarFraction lengthToleranceBarFraction = MIDITools.EBarFraction.eighth;
    public MIDITools.EBarFraction contiguousToleranceBarFraction = MIDITools.EBarFraction.eighth;

    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {

    }
}
