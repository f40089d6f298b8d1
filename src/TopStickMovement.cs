/*
 * Moves the entity from the top-down stick each call, unless the player character is rolling,
 * digging or hit. It turns the entity toward a blended look point, then drives its character
 * controller at a speed set by the stick's z component.
 */
using UnityEngine;

[System.Serializable]
public class TopStickMovement : MovementBase
{

    public float jumpHeight = 20f;
    /// <summary>
    /// Last world-space look point, blended with the new stick direction each call to smooth
    /// turning.
    /// </summary>
    Vector3 storedVector = Vector3.zero;

    Vector3 moveDirection = new Vector3();
    float angle = new float();
    float xPreviousAbsolute = new float();


    public override void Move(Entity e)
    {
        if (!(GMRewrite.currentCharacter as PlayerController).rolling && !(GMRewrite.currentCharacter as PlayerController).digging && !(GMRewrite.currentCharacter as PlayerController).hit)
        {
            Vector3 padDirection = InputController.instance.Joystick.GetPadDirection();
            float stickAngle = padDirection == Vector3.zero ? 0 : Vector3.Angle(Vector2.zero, padDirection);
            float angleFraction = stickAngle / 180;
            float turnSide = Vector3.Cross(Vector3.up, padDirection).z > 0 ? -1 : 1;

            float forwardSign = Mathf.Sign(.5f + -1 * ((angleFraction % 1) - .25f));
            float zSpeed = 0;
            if (forwardSign > .05f)
            {
                zSpeed = e.Speed.maxValue * forwardSign * padDirection.z;
                if (e.anim.GetBool("Laying"))
                    zSpeed = e.Speed.maxValue * 0 * padDirection.z;
            }

            Vector3 groundDirection = new Vector3(padDirection.x, 0, padDirection.y);
            GameObject lookTarget = new GameObject();
            // The temporary GameObject serves only as a LookAt target and is destroyed in the same
            // call.
            lookTarget.transform.position = e.transform.position + Vector3.Lerp(storedVector, groundDirection, .5f);
            lookTarget.transform.position = Vector3.Lerp(lookTarget.transform.position, e.transform.position + new Vector3(padDirection.x, 0, padDirection.y), e.Agility.maxValue);
            e.transform.LookAt(lookTarget.transform);
            storedVector = lookTarget.transform.position;
            Object.Destroy(lookTarget);

            // Example: padDirection.z of 0.5 gives 10, or 1.5 while laying. Speed.currentValue
            // eases halfway toward it each call, so 0 becomes 5.
            zSpeed = 20 * padDirection.z;
            if (e.anim.GetBool("Laying"))
                zSpeed *= .15f;

            e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, zSpeed, .5f);
            // Movement follows the entity's own forward axis plus a small downward component,
            // scaled by Time.deltaTime.
            moveDirection = e.transform.TransformDirection(0, -0.1f, 1) * e.Speed.currentValue;
            e.ccont.Move(moveDirection * Time.deltaTime);

        }
    }
}
