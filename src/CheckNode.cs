/*
 * Holds one graph vertex used in polygon tracing: its point index, its neighbour list, a parent
 * link set while a path is walked, and an exclude flag. Clear resets everything except the index,
 * so the node can be reused.
 */
using System.Collections.Generic;
using UnityEngine;

class CheckNode
{
    public List<CheckNode> connectedNodes;
    public int index;
    public CheckNode parentNode;
    public bool exclude;
    public CheckNode(int index){
        this.index = index;
        List<CheckNode> connectedNodes = new List<CheckNode>(); this.connectedNodes = connectedNodes;
        this.parentNode = null;
        this.exclude = false;
    }
    
    public void Clear()
    {
        this.connectedNodes.Clear();
        this.parentNode = null;
        this.exclude = false;
    }
}
