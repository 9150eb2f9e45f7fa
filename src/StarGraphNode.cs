/*
 * A graph node for one star: it copies the star's index and position and holds two neighbour
 * lists. Free empties both lists and then sets them to null.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarGraphNode
{
    public StarGraphNode(StarData star)
    {
        index = star.index;
        pos = star.position;
        conns = new List<StarGraphNode>();
        lines = new List<StarGraphNode>();
    }
    public void Free()
    {
        conns.Clear();
        lines.Clear();
        conns = null;
        lines = null;
    }
    public int index;
    public VectorLF3 pos;
    public List<StarGraphNode> conns;
    public List<StarGraphNode> lines;
}
