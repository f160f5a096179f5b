/*
 * Models a flat hexagon in the XZ plane with a centre, a corner radius and six neighbour links
 * named as clock positions, with twelve o'clock on +z. CreateNeighbour places a new hexagon at the
 * spacing where edges touch and links it to this hexagon and to the two existing neighbours
 * flanking it, so a grid can grow outward one hexagon at a time.
 */
using UnityEngine;

public class Hexagon {

    public float radius;
    public Vector3 centre;
    public Hexagon[] neighbours;
    public BinaryTriangleTree[] binTreeArray;

    public Hexagon(Vector3 in_centre, float in_radius)
    {
        neighbours = new Hexagon[6];

        centre = in_centre;
        radius = in_radius;
    }
	
	public void ResetCallCount()
	{
	}

    public Vector3 [] GetPoints()
    {
        // Corners step 60 degrees from +z; the seventh point, at 360 degrees, repeats the first so
        // the outline closes.
        Vector3 [] points = new Vector3[7];

        for(int i=0; i<7; i++)
        {
            float ang = i * Mathf.PI / 3;

            points[i] = centre + new Vector3(Mathf.Sin(ang), 0, Mathf.Cos(ang)) * radius;
        }

        return points;
    }

    public enum HexNeighbour
    {
        OneOClock,
        ThreeOClock,
        FiveOClock,
        SevenOClock,
        NineOClock,
        ElevenOClock,
    }

    public Vector3 GetNeighbourCentre(HexNeighbour neighbour)
    {
        // Adjacent centres lie 2·sin(60°)·radius, about 1.732 × radius, apart; angles run 30°,
        // 90°, …, so ThreeOClock (index 1) lands at 90°, straight along +x.
        float dist = Mathf.Sin(Mathf.PI / 3) * radius * 2;
        float ang = (1 + (int)neighbour * 2) * Mathf.PI / 6;

        Vector3 offset = new Vector3(Mathf.Sin(ang), 0, Mathf.Cos(ang)) * dist;

        return centre + offset;
    }

    public HexNeighbour GetOpposite(HexNeighbour neighbour)
    {
        HexNeighbour opp = HexNeighbour.OneOClock;

        switch (neighbour)
        {
            case HexNeighbour.OneOClock:
                opp = HexNeighbour.SevenOClock;
                break;
            case HexNeighbour.ThreeOClock:
                opp = HexNeighbour.NineOClock;
                break;
            case HexNeighbour.FiveOClock:
                opp = HexNeighbour.ElevenOClock;
                break;
            case HexNeighbour.SevenOClock:
                opp = HexNeighbour.OneOClock;
                break;
            case HexNeighbour.NineOClock:
                opp = HexNeighbour.ThreeOClock;
                break;
            case HexNeighbour.ElevenOClock:
                opp = HexNeighbour.FiveOClock;
                break;
        }

        return opp;
    }

    public void SetNeighbour(HexNeighbour neighbour, Hexagon hex)
    {
        neighbours[(int)neighbour] = hex;
        hex.neighbours[(int)GetOpposite(neighbour)] = this;
    }

    public Hexagon GetNeighbour(HexNeighbour neighbour)
    {
        return neighbours[(int)neighbour];
    }

    public HexNeighbour GetCCW(HexNeighbour from)
    {
        // Adding 5 modulo 6 steps back one position without going negative, e.g. OneOClock (0)
        // gives ElevenOClock (5).
        int CCWNumber = 5 + (int)from;

        return (HexNeighbour)(CCWNumber % 6);
    }

    public HexNeighbour GetCW(HexNeighbour from)
    {
        int CWNumber = 1 + (int)from;

        return (HexNeighbour)(CWNumber % 6);
    }

    public Hexagon CreateNeighbour(HexNeighbour neighbour)
    {
        Hexagon newHex = new Hexagon(GetNeighbourCentre(neighbour), radius);

        SetNeighbour(neighbour, newHex);

        // The hexagons on either side of the chosen direction also touch the new one; e.g.
        // creating OneOClock links an existing ThreeOClock neighbour as the new hexagon's
        // FiveOClock, which is GetOpposite(GetCCW(OneOClock)).
        Hexagon CW = neighbours[(int)GetCW(neighbour)];
        Hexagon CCW = neighbours[(int)GetCCW(neighbour)];

        if(CW != null)
            newHex.SetNeighbour(GetOpposite(GetCCW(neighbour)), CW);

        if (CCW != null)
            newHex.SetNeighbour(GetOpposite(GetCW(neighbour)), CCW);

        return newHex;
    }
}
