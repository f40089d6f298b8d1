/*
 * Contract for moving an entity and reporting its movement vector.
 */
using UnityEngine;

public interface IMovement {
    void Move( Entity e );
    Vector3 GetMovementVector();
}
