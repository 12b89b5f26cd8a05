using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Graph class which represents a Graph with a set of Nodes and a list of Edges.
    /// </summary>
    public class Graph
    {
        private List<Node> nodes = new List<Node>();
        private List<Edge> edges = new List<Edge>();

        #region Graph

        public int nodeCount { get { return nodes.Count; } }
        public int edgeCount { get { return edges.Count; } }

        /// <summary>
        /// Adds a Node to the Graph.
        /// </summary>
        public void AddNode(Node node)
        {
            nodes.Add(node);
        }

        /// <summary>
        /// Clears the search marks on every node; call it before each new search, or seen, cost and
        /// path_from from the last search would carry over.
        /// </summary>
        public void ResetNodes()
        {
            for (int i = 0; i < nodeCount; i++)
            {
                Node node = nodes[i];
                node.seen = false;
                node.path_from = null;
                node.cost = 0;
                node.predict = 0;
                node.next = false;
                node.target = false;
            }
        }

        /// <summary>
        /// Adds an Edge to the Graph and sets the edge cost. This is also added to the adjacenes array of the connected nodes in the Egde.
        /// </summary>
        public void AddEdge(Edge edge)
        {
            // The cost is the straight-line distance between the two nodes, taken once here: nodes
            // at (0,0,0) and (3,4,0) give 5. Moving a node later does not change it.
            edge.cost = Vector3.Distance(edge.first.transform.position, edge.second.transform.position);
            edges.Add(edge);
            // The edge goes into both nodes' lists, so it can be walked from either end.
            edge.first.GetComponent<Node>().edges.Add(edge);
            edge.second.GetComponent<Node>().edges.Add(edge);
        }
        #endregion
    }
}
