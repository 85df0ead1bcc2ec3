/*
 * Defines a node in a waypoint graph that bots follow: each node lists its possible successors,
 * hands one out at random, and draws links in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaypointNode : MonoBehaviour
{
    [Header("Následující body")]
    [Tooltip("Seznam bodů, které mohou následovat. Pokud je tu víc než jeden, bot si vybere.")]
    public List<WaypointNode> nextNodes; 

    // Vybere náhodný bod z seznamu (ideální pro křižovatky a paralelní větve)
    public WaypointNode GetNextNode()
    {
        // An empty list returns null, which stops bots that use the node. Random.Range with ints
        // excludes the upper bound, so every successor is equally likely.
        if (nextNodes.Count == 0) return null;
        if (nextNodes.Count == 1) return nextNodes[0];
        return nextNodes[Random.Range(0, nextNodes.Count)];
    }

    // Vizualizace v editoru (Paprsky)
    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        foreach (var node in nextNodes)
        {
            if (node != null)
            {
                Gizmos.DrawLine(transform.position, node.transform.position);
            }
        }
    }
}
