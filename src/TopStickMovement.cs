using UnityEngine;

[System.Serializable]
public class TopStickMovement : MovementBase
{

    public float jumpHeight = 20f;
    Vector3 storedVector = Vector3.zero;

    Vector3 moveDirection = new Vector3();
    float angle = new float();
    float xPreviousAbsolute = new float();


    public override void Move(Entity e)
    {
        // Movement is skipped while rolling, digging or hit. The current character must be a
        // PlayerController.
        if (!(GMRewrite.currentCharacter as PlayerController).rolling && !(GMRewrite.currentCharacter as PlayerController).digging && !(GMRewrite.currentCharacter as PlayerController).hit)
        {
            Vector3 temporaryDirection = InputController.instance.Joystick.GetPadDirection();
            float direction = temporaryDirection == Vector3.zero ? 0 : Vector3.Angle(Vector2.zero, temporaryDirection);
            float doubleDirection = direction / 180;
            float directionSide = Vector3.Cross(Vector3.up, temporaryDirection).z > 0 ? -1 : 1;

            float usthis = Mathf.Sign(.5f + -1 * ((doubleDirection % 1) - .25f));
            float zSpeed = 0;
            if (usthis > .05f)
            {
                zSpeed = e.Speed.maxValue * usthis * temporaryDirection.z;
                if (e.anim.GetBool("Laying"))
                    zSpeed = e.Speed.maxValue * 0 * temporaryDirection.z;
            }

            // The pad's y becomes world z, so the stick maps onto the ground plane.
            Vector3 neuDirection = new Vector3(temporaryDirection.x, 0, temporaryDirection.y);
            // A temporary look target that is destroyed in the same call.
            GameObject neuObj = new GameObject();
            neuObj.transform.position = e.transform.position + Vector3.Lerp(storedVector, neuDirection, .5f);
            neuObj.transform.position = Vector3.Lerp(neuObj.transform.position, e.transform.position + new Vector3(temporaryDirection.x, 0, temporaryDirection.y), e.Agility.maxValue);
            e.transform.LookAt(neuObj.transform);
            storedVector = neuObj.transform.position;
            Object.Destroy(neuObj);

            zSpeed = 20 * temporaryDirection.z;
            // Laying cuts speed to 15 percent, so 20 becomes 3.
            if (e.anim.GetBool("Laying"))
                zSpeed *= .15f;

            // Speed moves halfway toward the target each frame. For example, going from 0 toward
            // 20 gives 10, then 15.
            e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, zSpeed, .5f);
            // The -0.1 y adds a small downward push to forward motion, scaled by speed.
            moveDirection = e.transform.TransformDirection(0, -0.1f, 1) * e.Speed.currentValue;
            e.ccont.Move(moveDirection * Time.deltaTime);

        }
    }
}
