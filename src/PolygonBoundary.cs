/*
 * Collects 2D segments into an undirected graph of unique points and extracts the closed faces it
 * encloses as point lists. addEdge, through addPoint, fills _points, _nodes and a map of directed
 * edges. boundary then prunes dangling chains with cropLeafNodes and walks from each remaining
 * node with searchPolygon, always taking the sharpest right turn, and keeps loops whose signed
 * area is negative. It can then drop polygons flagged by CreateWorld.IsPolygonBAllInPolygonA. Node
 * and polygon lists outlive Clear, and the length fields, not the list counts, mark how many
 * entries are live.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PolygonBoundary : MonoBehaviour
{
    /// <summary>
    /// Number of live entries at the front of _nodes; the list can be longer after Clear.
    /// </summary>
    private int _nodeLength;
    /// <summary>
    /// Number of live polygons at the front of _polygons; entries past it are spare.
    /// </summary>
    private int _polygonLength;

    private List<Vector2> _points = new List<Vector2>();
    /// <summary>
    /// One entry per direction, keyed "start-end". True means the directed edge can still be
    /// walked; false means a traced loop has used it.
    /// </summary>
    private Dictionary<string, bool> _edges = new Dictionary<string, bool>();
    private List<CheckNode> _nodes = new List<CheckNode>();
    private List<List<Vector2>> _polygons = new List<List<Vector2>>();
    public PolygonBoundary()
    {
        Clear();
        this._nodes.Clear();
        this._polygons.Clear();
    }
    
    public void Clear()
    {
        this._points.Clear();
        this._nodeLength = 0;
        this._edges.Clear();
        this._polygonLength = 0;
    }

    public int getPolygonLength()
    {
        return this._polygonLength;
    }

    /// <summary>
    /// edgeKey(3, 7) is "3-7", distinct from "7-3", so each direction is tracked separately.
    /// </summary>
    private string edgeKey(int startIndex, int stopIndex)
    {
        return string.Format("{0}-{1}", startIndex, stopIndex);
    }

    /// <summary>
    /// Returns the stored list itself, so a later run that reuses the slot changes it. An index at
    /// or past the live count gives a new empty list.
    /// </summary>
    public List<Vector2> getPolygonAt(int index)
    {
        List<Vector2> ret = new List<Vector2>();
        if (index < this._polygonLength)
        {
            ret = this._polygons[index];
        }

        return ret;
    }

    /// <summary>
    /// Advances _polygonLength and returns the list in the new last live slot, cleared. A new list
    /// is appended first whenever the live count does not exceed the list count, so that slot
    /// always exists.
    /// </summary>
    private List<Vector2> addPolygon()
    {
        if (this._polygonLength <= this._polygons.Count)
    	{
    	    List<Vector2> points = new List<Vector2>();
    	    this._polygons.Add(points);
    	}
    	this._polygonLength++;
    	this._polygons[this._polygonLength - 1].Clear();
    	return this._polygons[this._polygonLength - 1];
    }

    /// <summary>
    /// Out-of-range indices are ignored. Unlike the count-only drop in searchPolygon, this removes
    /// the entry and shifts later polygons down one.
    /// </summary>
    private void removePolygon(int index)
    {
        if (index < 0)
        {
            return;
        }

        if (index >= this._polygonLength)
        {
            return;
        }
    	this._polygons.RemoveAt(index);
    	this._polygonLength--;
    }

    /// <summary>
    /// Returns the index of an equal existing point, or appends the point and returns its new
    /// index. The node at that index is created or cleared, so _nodes stays aligned with _points.
    /// </summary>
    public int addPoint(Vector2 point)
    {
        int lastNode = -1;
    	for (int i = 0; i < this._points.Count; i++) {
    		// Unity's Vector2 == compares approximately, so nearly equal points merge into one
    		// node.
    		if (point == this._points[i]) {
    			lastNode = i;
                break;
    		}
    	}

        if (lastNode != -1)
        {
            return lastNode;
        }

    	this._points.Add(point);
        
    	// After Clear, _nodes can still hold old nodes, so one is cleared and reused instead of
    	// allocating.
    	if (this._nodes.Count < this._points.Count) {
    		CheckNode node = new CheckNode(this._points.Count - 1);
    		this._nodes.Add(node);
    	}
    	else {
    		this._nodes[this._points.Count - 1].Clear();
    	}
    	this._nodeLength = this._points.Count;
    	
    
    	return this._points.Count - 1;
    }

    private bool connect(int startIndex, int stopIndex)
    {
        // Throws for a pair that was never added; callers only ask about pairs taken from
        // adjacency lists, which addEdge records.
        return this._edges[this.edgeKey(startIndex, stopIndex)];
    }

    public bool addEdge(Vector2 start, Vector2 stop)
    {
        int startIndex = this.addPoint(start);
        int stopIndex = this.addPoint(stop);
        if (startIndex == -1) {
            return false;
        }
        if (stopIndex == -1) {
            return false;
        }
        
        // A segment whose ends map to the same point is rejected, though the point stays added.
        if (startIndex == stopIndex) {
            return false;
        }
        
        if (!this._edges.ContainsKey(this.edgeKey(startIndex, stopIndex)) || this._edges[this.edgeKey(startIndex, stopIndex)] == false) {
    		this._nodes[startIndex].connectedNodes.Add(this._nodes[stopIndex]);
            this._edges[this.edgeKey(startIndex, stopIndex)] = true;
    	}
    	if (!this._edges.ContainsKey(this.edgeKey(stopIndex, startIndex)) || this._edges[this.edgeKey(stopIndex, startIndex)] == false) {
    		this._nodes[stopIndex].connectedNodes.Add(this._nodes[startIndex]);
            this._edges[this.edgeKey(stopIndex, startIndex)] = true;
    	}
        return true;
    }

    /// <summary>
    /// Strips dangling chains. A node with exactly one neighbour is unlinked from it and excluded,
    /// then that neighbour is checked in turn. For a chain A–B–C hanging off a loop at C, A and B
    /// are excluded and C keeps its loop edges. Nodes with zero or several neighbours are left
    /// alone.
    /// </summary>
    private void cropLeafNodes(CheckNode node)
    {
        int index = -1;
        CheckNode connectedNode = null;
        if (node.connectedNodes.Count == 0)
        {
            return;
        }

        if (node.connectedNodes.Count == 1) {
            
            connectedNode = node.connectedNodes[0];
            for (int i = 0; i < connectedNode.connectedNodes.Count; i++) {
                if (node == connectedNode.connectedNodes[i]) {
                    index = i;
                    break;
                }
            }
            if (index != -1) {
                connectedNode.connectedNodes.RemoveAt(index);
                
            }
            node.connectedNodes.Clear();
            node.exclude = true;

            this.cropLeafNodes(connectedNode);
        }
    }

    /// <summary>
    /// Gives the counter-clockwise angle from v1 to v2. With keepPositive the result lies in [0,
    /// 2π): v1 at π and v2 at -π/2 give -3π/2 + 2π = π/2. Otherwise only values below -π are
    /// shifted up.
    /// </summary>
    private float vectorIncludedAngle(Vector2 v1, Vector2 v2, bool keepPositive)
    {
        float ret =
        	Mathf.Atan2(v2.y, v2.x)
        	- Mathf.Atan2(v1.y, v1.x);
    	if (keepPositive) {
    		if (ret < 0) {
    			ret += 2 * Mathf.PI;
    		}
    	}
    	else {
    		if (ret < - Mathf.PI) {
    			ret += 2 * Mathf.PI;
    		}
    	}
    	return ret;
    }

    /// <summary>
    /// For each neighbour of startNode, walks edge by edge and records parentNode links until it
    /// returns to startNode or gets stuck. A closed walk is read back into a new polygon and its
    /// directed edges are marked used, so it is never traced the same way again. The parent links
    /// are then cleared for the next walk.
    /// </summary>
    private void searchPolygon(CheckNode startNode)
    {
        CheckNode searchNode = null;
    	for (int i = 0; i < startNode.connectedNodes.Count; i++) {
    		searchNode = startNode.connectedNodes[ i ];
    		searchNode.parentNode = startNode;
    		int j;
            CheckNode lastNode;
            while (true)
    		{
    			// Stops when the edge just taken was already used by an earlier loop.
    			if (!this.connect(searchNode.parentNode.index, searchNode.index))
                {
                    break;
                }
    			if (searchNode.index == startNode.index) {
                    break;
                }

    			CheckNode candidateNode = null;
    			// Points from the current node back toward its parent. Candidates are measured
    			// counter-clockwise from it, so the smallest angle is the sharpest right turn.
    			// When arriving along +x, a downward edge scores π/2, straight ahead scores π and
    			// upward scores 3π/2.
    			Vector2 searchVector =
    				this._points[searchNode.parentNode.index]
    				- this._points[searchNode.index]
    				;
    			Vector2 candidateVector;
    			float angle;
    			float minAngle = float.MaxValue;
    			for (j = 0; j < searchNode.connectedNodes.Count; j++) {
    				// The edge straight back to the parent is never chosen.
    				if (searchNode.connectedNodes[ j ].index == searchNode.parentNode.index) {
    					continue;
    				}
    				if (searchNode.exclude) {
    					continue;
    				}
    				if (!this.connect(searchNode.index, searchNode.connectedNodes[ j ].index)) {
    					continue;
    				}
    				candidateVector =
    					this._points[searchNode.connectedNodes[ j ].index]
    					- this._points[searchNode.index]
    					;
    				angle =
    					this.vectorIncludedAngle(searchVector, candidateVector, true);
    				if (angle < minAngle) {
    					minAngle = angle;
    					candidateNode = searchNode.connectedNodes[ j ];
    				}
    			}
    			
                if (candidateNode == null)
                {
                    break;
                }
    			// A candidate that already has a parent lies on the path being traced, so the walk
    			// stops there.
    			if (candidateNode.parentNode != null) {
                    break;
                }
                candidateNode.parentNode = searchNode;

    			searchNode = candidateNode;
    		}

            // Follows parent links back from startNode and inserts each point at the front, so a
            // walk S→A→B→C→S yields [A, B, C, S].
            if (searchNode.index == startNode.index) {
    
                List<Vector2> polygon = this.addPolygon();

                lastNode = searchNode;
    			while (true)
                {
    				polygon.Insert(0, new Vector2(this._points[lastNode.index].x, this._points[lastNode.index].y));
    				if (lastNode.parentNode.index == startNode.index) {
                        break;
                    }
                    if (lastNode.parentNode == null) {
                        break;
                    }
                    lastNode = lastNode.parentNode;
                }

                this._polygons[this._polygonLength - 1] = polygon;

                // A face traced by right turns runs clockwise, so its shoelace area is negative.
                // The outer boundary traced the same way runs counter-clockwise and is discarded.
                float polygonArea = this.computeAreaByPointArray(polygon);
                if (polygon.Count >= 3 && polygonArea < 0) {
        
    			    lastNode = searchNode;
    			    while (true) {
    		
						// Marks each directed edge of the loop, such as "S-A", as used.
						this._edges[this.edgeKey(lastNode.parentNode.index, lastNode.index)] = false;
                        if (lastNode.parentNode.index == startNode.index) {
                            break;
                        }
                        if (lastNode.parentNode == null) {
                            break;
                        }
                        lastNode = lastNode.parentNode;
				    }
                }
                else {
                    // Drops the new polygon by count only; the next addPolygon reuses its slot.
                    this._polygonLength--;
    			    lastNode = searchNode;

    			    while (true) {
    		
						this._edges[this.edgeKey(lastNode.parentNode.index, lastNode.index)] = false;
                        if (lastNode.parentNode.index == startNode.index) {
                            break;
                        }
                        if (lastNode.parentNode == null) {
                            break;
                        }
                        lastNode = lastNode.parentNode;
				    }
                }
            }

            // Clears parent links along the whole walk, whether kept or not, stopping at the link
            // into startNode.
            lastNode = searchNode;
            while(true){
    			if (lastNode.parentNode == null) {
    				break;
    			}
                if (lastNode.parentNode.index == startNode.index) {
    				lastNode.parentNode = null;
    				break;
    			}
                CheckNode tempNode = lastNode;
                lastNode = lastNode.parentNode;
    			tempNode.parentNode = null;
    		}
    	}
    }

    /// <summary>
    /// Call this after all edges are added. Pruning comes first so that excluded nodes are skipped
    /// as starting points. When reserveHoles is false, polygon i is removed if
    /// IsPolygonBAllInPolygonA returns true for it against any other polygon.
    /// </summary>
    public void boundary(bool reserveHoles)
    {
        List<int> spanPolygon = new List<int>();
        int index = 0;
        for (; index < this._nodeLength; index++)
        {
            this.cropLeafNodes(this._nodes[index]);
        }

        for (index = 0; index < this._nodeLength; index++)
        {
            if (this._nodes[index].exclude) {
                continue;
            }
            
            this.searchPolygon(this._nodes[index]);
        }

        if (!reserveHoles)
        {
            spanPolygon.Clear();
            for (index = 0; index < this._polygonLength; index++)
            {
                for (int i = 0; i < this._polygonLength; i++)
                {
                    if (index == i)
                    {
                        continue;
                    }

                    // The Contains check keeps each index once, so no polygon is removed twice.
                    if (CreateWorld.IsPolygonBAllInPolygonA(this._polygons[index], this._polygons[i]) && !spanPolygon.Contains(i))
                    {
                        spanPolygon.Add(i);
                    }
                }
            }

            // Removed from the highest index down, so each removal leaves the lower ones in place.
            spanPolygon.Sort();
            while (spanPolygon.Count > 0)
            {
                this.removePolygon(spanPolygon[spanPolygon.Count - 1]);
                spanPolygon.RemoveAt(spanPolygon.Count - 1);
            }
        }
    }

    /// <summary>
    /// Shoelace formula: the wrapped sum of x_i*y_{i+1} - y_i*x_{i+1}, halved, which is positive
    /// for counter-clockwise order. The points (0,0), (1,0), (1,1), (0,1) give (0+1+1+0)/2 = 1, and
    /// the reversed order gives -1.
    /// </summary>
    private float computeAreaByPointArray(List<Vector2> points)
    {
        // Fewer than two points enclose no area.
        if (points.Count < 2) {
            return 0;
        }
        if (points.Count == 2) {
            return (points[0].x*points[1].y - points[0].y*points[1].x)/2;
        }
        float ret = 0;
        int count = points.Count;

        for(int i = 0; i < points.Count; i++)
        {
            Vector2 vert = points[i % count];
            Vector2 vertNext = points[(i + 1) % count];
            
            ret += vert.x * vertNext.y - vert.y * vertNext.x;
        }
        ret /= 2;
        return ret;
    }
}
