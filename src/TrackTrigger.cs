/*
 * Marks a checkpoint or the finish line. When any collider whose object or parent has a Player
 * enters, it reports that racer, its own type and its index to the scene's StartManager.
 */
using UnityEngine;

public class TrackTrigger : MonoBehaviour
{
    public enum TriggerType { Checkpoint, FinishLine }
    
    public TriggerType type;
    public int checkpointIndex = 1;

    private void OnTriggerEnter(Collider other)
    {
        // Hledáme závodníka v rodičích collideru
        Player racer = other.GetComponentInParent<Player>();
                     
        if (racer != null)
        {
            // The StartManager is found again by a scene search on every crossing.
            StartManager sm = FindFirstObjectByType<StartManager>();
            if (sm != null)
            {
                // Průjezd předáme správci závodu
                sm.OnRacerCrossed(racer, type, checkpointIndex);
            }
        }
    }
}
