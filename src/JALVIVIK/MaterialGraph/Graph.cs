/*
 * Runs working copies of a node graph asset. CreateInstance clones the asset and its nodes. Init
 * rebuilds each node's dependency set from the connections and initializes the nodes in dependency
 * order. The Set calls write values into input nodes and mark those nodes invalid. BuildTextures
 * processes the non-output nodes, each after its dependencies; FinalizeGraph then processes the
 * texture outputs not flagged sync, while GetTextureSync processes a single output and its chain
 * at once. Connections match nodes by GUID, inputs are found by object name and outputs by
 * nodeName, and DestroyInstance releases a copy together with its nodes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JALVIVIK.MaterialGraph
{
    // A material graph: nodes (found by their names) joined by connections from a node's output field to
    // another node's input field. Input nodes take the values set from outside; BuildTextures computes every
    // node before its dependants; FinalizeGraph writes the output nodes' textures, handed out by GetTexture.
    [System.Serializable]
    public class Graph : ScriptableObject
    {
        /// <summary>
        /// Links the field outputName of the node whose GUID is outputNode to the field inputName
        /// of the node inputNode. The input side becomes dependent on the output side.
        /// </summary>
        [System.Serializable]
        public class Connection
        {
            public string inputNode;
            public string inputName;
            public string outputNode;
            public string outputName;
        }

        // bytes held by the texture buffers of all graphs
        public static long totalMemory;

        public int textureSize = 512;

        public List<Node> nodes = new List<Node>();

        public List<Connection> connections = new List<Connection>();

        // set when BuildTextures has computed the graph; FinalizeGraph clears it
        [System.NonSerialized]
        public bool finished;

        /// <summary>
        /// Fresh copies start false, and BuildTextures and GetTextureSync call Init first while it
        /// is false.
        /// </summary>
        [System.NonSerialized]
        private bool inited;

        // A working copy of a graph asset, with copies of its nodes
        public static Graph CreateInstance(Graph original)
        {
            // Instantiate also copies the node list's references to the asset's nodes, so the list
            // is replaced with fresh node clones. The names are restored because FindInput matches
            // node.name.
            Graph graph = Instantiate(original);
            graph.name = original.name;
            graph.finished = false;
            graph.inited = false;
            graph.nodes = new List<Node>();
            // The list is new but its Connection objects are shared with the asset, so editing one
            // of them changes the asset too.
            graph.connections = new List<Connection>(original.connections);
            foreach (Node originalNode in original.nodes)
            {
                Node node = Instantiate(originalNode);
                node.name = originalNode.name;
                // Each clone starts with an empty dependency set, which Init fills, and an INVALID
                // status.
                node.dependencies = new HashSet<string>();
                node.status = Status.INVALID;
                node.SetGraph(graph);
                graph.nodes.Add(node);
            }
            return graph;
        }

        /// <summary>
        /// Each node's own Destroy runs before the node object itself is destroyed; the graph is
        /// destroyed last.
        /// </summary>
        public static void DestroyInstance(Graph graph)
        {
            foreach (Node node in graph.nodes)
            {
                node.Destroy();
                Destroy(node);
            }
            graph.nodes.Clear();
            Destroy(graph);
        }

        public void Init()
        {
            foreach (Node node in nodes)
            {
                // Clearing first keeps a repeated Init from retaining dependencies from an earlier
                // run.
                node.dependencies.Clear();
            }
            foreach (Connection connection in connections)
            {
                // A connection whose input GUID matches no node is skipped. Output GUIDs are added
                // unchecked, and AddInOrder later skips any it cannot find. Example: a connection
                // A→B makes B depend on A.
                Node node = FindNode(connection.inputNode);
                if (node != null)
                {
                    node.AddDependency(connection.outputNode);
                }
            }
            foreach (Node node in ProcessingOrder(nodes))
            {
                node.Init(this);
            }
            inited = true;
        }

        // The node and field connected to the given input of the node with that GUID
        public Node GetConnection(string guid, string inputName, out string outputName)
        {
            // The first matching connection wins. With no match, the method returns null and
            // outputName is "".
            foreach (Connection connection in connections)
            {
                if (connection.inputNode == guid && connection.inputName == inputName)
                {
                    outputName = connection.outputName;
                    return FindNode(connection.outputNode);
                }
            }
            outputName = "";
            return null;
        }

        public void SetColor(string name, Color color)
        {
            SetValue(name, color);
        }

        public void SetFloat(string name, float value)
        {
            SetValue(name, value);
        }

        public void SetInt(string name, int value)
        {
            SetValue(name, value);
        }

        public void SetStripe(string name, TextAsset stripe)
        {
            SetValue(name, stripe);
        }

        // a grayscale level 0..1 for a uniform grayscale node
        public void SetGrayscale(string name, float value)
        {
            UniformGrayscaleNode node = FindInput(name) as UniformGrayscaleNode;
            if (node != null)
            {
                // Out-of-range values are clamped first. Example: 0.5 gives 127.5, which rounds to
                // 128, and 1.3 gives 255.
                node.color = (byte)Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
                Invalidate(node);
            }
        }

        public void SetTexture(string name, Texture2D texture)
        {
            InputNode node = FindInput(name);
            // Only the two texture node kinds take a texture. Any other node, or an unknown name,
            // leaves the graph unchanged.
            if (node is Texture32bitNode)
            {
                ((Texture32bitNode)node).Set(texture);
                Invalidate(node);
            }
            else if (node is Texture8bitNode)
            {
                ((Texture8bitNode)node).Set(texture);
                Invalidate(node);
            }
        }

        // Computes every node but the outputs, each after the nodes it depends on
        public void BuildTextures()
        {
            if (!inited)
            {
                Init();
            }
            // Cleared before the pass, so the flag is true only after a complete run.
            finished = false;
            foreach (Node node in ProcessingOrder(nodes))
            {
                // Outputs are skipped here and written by FinalizeGraph instead.
                if (!(node is OutputNode))
                {
                    node.Process();
                }
            }
            finished = true;
        }

        // Writes the computed results into the output textures
        public void FinalizeGraph()
        {
            foreach (Node node in nodes)
            {
                TextureOutputNode output = node as TextureOutputNode;
                // Outputs with sync set are skipped here.
                if (output != null && !output.sync)
                {
                    output.Process();
                }
            }
            finished = false;
        }

        // The texture of the output named so, as the last FinalizeGraph wrote it
        public Texture2D GetTexture(string name)
        {
            TextureOutputNode output = FindOutput(name);
            // The output field can predate the latest input changes until FinalizeGraph or
            // GetTextureSync runs again.
            return output != null ? output.output : null;
        }

        // Computes the output named so and what it depends on, now
        public Texture2D GetTextureSync(string name)
        {
            TextureOutputNode output = FindOutput(name);
            if (output == null)
            {
                return null;
            }
            if (!inited)
            {
                Init();
            }
            // Only this output's own dependency chain is processed, the output itself last. Unlike
            // BuildTextures, the finished flag is left unchanged.
            foreach (Node node in ProcessingOrder(new List<Node> { output }))
            {
                node.Process();
            }
            return output.output;
        }

        private void SetValue<T>(string name, T value)
        {
            InputNode node = FindInput(name);
            if (node == null)
            {
                return;
            }
            // The first public instance field whose declared type is exactly T receives the value.
            // Reflection does not guarantee field order, and an int field is never set by
            // SetFloat. With no matching field, nothing changes and the node is not invalidated.
            foreach (FieldInfo field in node.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(T))
                {
                    field.SetValue(node, value);
                    Invalidate(node);
                    return;
                }
            }
        }

        private void Invalidate(Node node)
        {
            // Only this node is marked; the nodes that depend on it are not.
            node.status = Status.INVALID;
            finished = false;
        }

        private Node FindNode(string guid)
        {
            foreach (Node node in nodes)
            {
                if (node.GUID == guid)
                {
                    return node;
                }
            }
            return null;
        }

        private InputNode FindInput(string name)
        {
            foreach (Node node in nodes)
            {
                if (node is InputNode && node.name == name)
                {
                    return (InputNode)node;
                }
            }
            return null;
        }

        private TextureOutputNode FindOutput(string name)
        {
            foreach (Node node in nodes)
            {
                TextureOutputNode output = node as TextureOutputNode;
                if (output != null && output.nodeName == name)
                {
                    return output;
                }
            }
            return null;
        }

        // The given nodes and all they depend on, every node after its dependencies
        private List<Node> ProcessingOrder(List<Node> targets)
        {
            List<Node> order = new List<Node>();
            HashSet<Node> visited = new HashSet<Node>();
            foreach (Node node in targets)
            {
                AddInOrder(node, order, visited);
            }
            return order;
        }

        private void AddInOrder(Node node, List<Node> order, HashSet<Node> visited)
        {
            // A node reached through two paths is added once. On a cycle, the revisit stops the
            // recursion, so some node of the cycle ends up before one of its dependencies.
            if (!visited.Add(node))
            {
                return;
            }
            foreach (string guid in node.dependencies)
            {
                Node dependency = FindNode(guid);
                if (dependency != null)
                {
                    AddInOrder(dependency, order, visited);
                }
            }
            // Adding a node after its dependencies gives a post-order. Example: if C depends on A
            // and B, and B depends on A, the order is A, B, C.
            order.Add(node);
        }
    }
}
