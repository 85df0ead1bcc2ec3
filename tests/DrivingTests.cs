using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests : SceneTest
{
    [Fact]
    public void WaypointGivesItsOnlyNextNodeABranchAtAForkAndNullAtTheEnd()
    {
        Assert.Same(scene.nodes[1], scene.nodes[0].GetNextNode());

        var picked = Enumerable.Range(0, 40).Select(_ => scene.nodes[3].GetNextNode()).Distinct();
        Assert.Equal(new[] { scene.nodes[4], scene.nodes[8] }.OrderBy(n => n.name), picked.OrderBy(n => n.name));

        Assert.Null(new GameObject("End").AddComponent<WaypointNode>().GetNextNode());
    }
}
