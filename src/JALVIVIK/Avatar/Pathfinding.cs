using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;

namespace JALVIVIK.Avatar {
    /// <summary>
    /// The mechanic's way finding in the garage: a graph of the Node children of "nodes" joined by the Edge children of "edges".
    /// The fixing spots around the current car (the Nodes under "FixingNodes") join the graph through edges made under "temp",
    /// each to the garage node its "connection" names. Astar leaves the way from start to end in "stack", start on top.
    /// </summary>
    public class Pathfinding {

        public bool carConnected;
        public Stack<Node> stack = new Stack<Node>();

        private GameObject nodes, edges, temp;
        private Graph graph;

        public Pathfinding(GameObject nodes, GameObject edges, GameObject temp) {
            this.nodes = nodes;
            this.edges = edges;
            this.temp = temp;
            ConnectCar();
        }

        // (Re)builds the graph with the fixing spots of the car now in the garage.
        public void ConnectCar() {
            graph = new Graph();
            carConnected = false;

            if(temp != null) {
                for(int i = temp.transform.childCount - 1; i >= 0; i--) {
                    // Destroy takes effect at the end of the frame, so the old links still exist
                    // as children while new ones are added below.
                    Object.Destroy(temp.transform.GetChild(i).gameObject);
                }
            }

            Node[] garageNodes = nodes != null ? nodes.GetComponentsInChildren<Node>() : new Node[0];
            GameObject fixing = GameObject.Find("FixingNodes");
            Node[] fixingNodes = fixing != null ? fixing.GetComponentsInChildren<Node>() : new Node[0];

            foreach(Node node in garageNodes) {
                // Edge lists are emptied before the refill, since Astar walks node.edges.
                node.edges.Clear();
                graph.AddNode(node);
            }
            foreach(Node node in fixingNodes) {
                node.edges.Clear();
                graph.AddNode(node);
            }

            if(edges != null) {
                foreach(Edge edge in edges.GetComponentsInChildren<Edge>()) {
                    // Edges with a missing end are left out of the graph.
                    if(edge.first != null && edge.second != null) {
                        graph.AddEdge(edge);
                    }
                }
            }

            foreach(Node node in fixingNodes) {
                if(string.IsNullOrEmpty(node.connection)) {
                    continue;
                }
                foreach(Node target in garageNodes) {
                    // Matched by GameObject name, first match only. carConnected is set once any
                    // fixing node gets a link.
                    if(target.name == node.connection) {
                        GameObject link = new GameObject(node.name + "-" + target.name);
                        if(temp != null) {
                            link.transform.SetParent(temp.transform);
                        }
                        Edge edge = link.AddComponent<Edge>();
                        edge.first = node;
                        edge.second = target;
                        graph.AddEdge(edge);
                        carConnected = true;
                        break;
                    }
                }
            }
        }

        // A* search from start to end over the edge costs, guided by the straight distance to end.
        public void Astar(Node start, Node end) {
            graph.ResetNodes();
            // An unreachable end leaves the stack empty.
            stack.Clear();

            MinHeap<Node> open = new MinHeap<Node>();
            start.cost = 0f;
            start.predict = Vector3.Distance(start.transform.position, end.transform.position);
            open.Add(start);

            bool found = false;
            while(open.Count > 0) {
                Node current = open.Pop();
                // A node that has already been expanded is skipped if it comes off the heap again.
                if(current.seen) {
                    continue;
                }
                current.seen = true;

                if(current == end) {
                    found = true;
                    break;
                }

                foreach(Edge edge in current.edges) {
                    Node other = edge.first == current ? edge.second : edge.first;
                    if(other == null || other.seen) {
                        continue;
                    }
                    float cost = current.cost + edge.cost;
                    // A set path_from marks a node already given a cost in this search. start has
                    // none, so it is checked separately.
                    bool reached = other == start || other.path_from != null;
                    if(!reached || cost < other.cost) {
                        if(reached) {
                            open.Remove(other);
                        }
                        other.cost = cost;
                        other.predict = Vector3.Distance(other.transform.position, end.transform.position);
                        other.path_from = current;
                        open.Add(other);
                    }
                }
            }

            if(!found) {
                return;
            }

            // Walks predecessors from end and stops at start whatever its path_from holds, so
            // start is pushed last and sits on top.
            for(Node node = end; node != null; node = node == start ? null : node.path_from) {
                stack.Push(node);
            }
        }
    }
}
