/*
 * Base type for graph nodes: a serializable ScriptableObject that holds an editor position, a
 * GUID, dependency GUIDs and a run status. Subclasses override the virtual Init, Process and
 * Destroy. Inputs are pulled rather than pushed: ReadValue asks the owning graph which node and
 * output field feed a named input.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;

namespace JALVIVIK.MaterialGraph{
[System.Serializable]
public class Node : ScriptableObject
{
    public static Color orangeColor = new Color(1f, 0.64f, 0f);

    [HideInInspector]
    public Vector2 position;

    public string GUID;

    [System.NonSerialized]
    public HashSet<string> dependencies = new HashSet<string>();

    [System.NonSerialized]
    public Status status;

    [System.NonSerialized]
    public bool mainNode; //just for the UI

    protected Graph graph;

    public void SetGraph(Graph graph){
        this.graph = graph;
    }

    public virtual void Process(){}

    public virtual void Destroy(){}

    protected bool ReadValue<T>(string name, out T retVal){

        retVal = default(T); //setting a default value

        string outputName = "";
        // A null result marks this node INVALID and leaves the value at its default.
        Node outputNode = graph.GetConnection(GUID, name, out outputName);
        
        if(outputNode == null){
            status = Status.INVALID;
            return false;
        }
        FieldInfo[] fields = outputNode.GetType()
            .GetFields(BindingFlags.Public | BindingFlags.Instance);

        // The value is read live from the source node's public field by reflection, so it reflects
        // whatever the source last wrote. A field of a different type makes the cast throw.
        foreach(FieldInfo field in fields){
            if(field.Name == outputName){
                retVal = (T)field.GetValue(outputNode);
                return true;
        }}

        return false;
    }

    public virtual void Init(Graph parent = null){
        if(parent != null) graph = parent;
    }

    public void AddDependency(string guid)
    {
        dependencies.Add(guid);
    }

}
}
