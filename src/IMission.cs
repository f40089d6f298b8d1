/*
 * Contract for a mission: its type, completed flag, completion count and world position.
 */
using UnityEngine;

public interface IMission {
    MissionType MissionType { get; }
    bool MissionCompleted { get; set; }
    int CompletionCount { get; set; }
    Vector3 position { get;}
}
