/*
 * Steers a first-person camera from either the device accelerometer or the gamepad, chosen by
 * mode. Each Follow call low-pass filters the chosen vector and turns it into pitch, yaw and roll
 * angles. It pins the camera to the target plus an offset. While the entity cannot move, the
 * camera copies the entity's rotation instead.
 */
using UnityEngine;

public class FirstPersonCameraMode : BaseCameraMode
{
    public float currentAngle = 0;

    public float angleHorizontalMax = 135;

    public float angleVerticalMax = 65;

    public bool Full360 = true;

    public CMRewrite mode = CMRewrite.TILT;

    private Entity _e;
    /// <summary>
    /// While unset, falls back to the game's current character on each read until one is found.
    /// </summary>
    public Entity e
    {
        get
        {
            if (_e == null)
            {
                _e = GMRewrite.currentCharacter;
            }

            return _e;
        }
        set
        {
            _e = value;
        }
    }

    private Vector3 acceleration;

    /// <summary>
    /// The chained defaults give angle 0, Full360 on and TILT mode.
    /// </summary>
    public FirstPersonCameraMode() : this(0)
    {

    }

    public FirstPersonCameraMode(float f) : this(f, true)
    {

    }

    public FirstPersonCameraMode(float f, bool full360) : this(f, full360, CMRewrite.TILT)
    {

    }

    public FirstPersonCameraMode(float initAngle, bool full360, CMRewrite mode)
    {
        currentAngle = initAngle;
        Full360 = full360;
        this.mode = mode;
    }

    public FirstPersonCameraMode SetEntity(Entity e)
    {
        this.e = e;
        return this;
    }

    public override void Follow(CameraRewrite cam)
    {

        // The offset follows the target's own up and forward axes; targetOffset.x is ignored.
        Vector3 interpose = cam.target.up * cam.targetOffset.y + cam.target.forward * cam.targetOffset.z;

        var padVector = InputController.instance.Joystick.GetPadDirection();

        // padVector.z is the stick magnitude. At 0 the steering vector is straight up, and at 1 it
        // is the stick direction scaled by that magnitude.
        Vector3 controllerSteeringDirection = new Vector3(padVector.x, 0, padVector.y) * padVector.z;
        var padSteering = Vector3.Lerp(Vector3.up, controllerSteeringDirection, padVector.z);

        Vector3 sample = Vector3.zero;

        switch (mode)
        {
            case CMRewrite.PAD:
                sample = padSteering;
                break;
            // TILT, FPS and any other mode except PAD read the accelerometer.
            default:
                sample = Input.acceleration;
                break;
        }

        // Exponential smoothing: a sample jumping from 0 to 1 gives 0.1 after one frame and 0.19
        // after two.
        acceleration = 0.1f * sample + 0.9f * acceleration;


        float tiltX = Mathf.Sqrt(acceleration.x * acceleration.x + acceleration.y * acceleration.y);

        float tiltY = Mathf.Sqrt(acceleration.y * acceleration.y + acceleration.z * acceleration.z);

        // TILT MODES MIRRORED; FPS UNMIRRORED

        float z = Mathf.Atan2(-acceleration.x, tiltY);
        z += mode != CMRewrite.FPS ? -Mathf.PI : 0;


        // Subtracting a quarter turn makes an upright device level. For acceleration (0,-1,0),
        // tiltX is 1 and z is 0, so atan2 gives π/2 and the pitch is 0.
        float x = Mathf.Atan2(tiltX, acceleration.z) - 1.5707964f;


        Quaternion rot = cam.transform.rotation;

        float roll = z * Mathf.Rad2Deg;
        // For non-FPS modes this +180 cancels the -π added to z, so roll matches across modes. Yaw
        // uses -z, so in tilt modes it carries an extra 180 degrees.
        roll += mode != CMRewrite.FPS ? 180 : 0;
        // Pitch range is asymmetric, -65 to 32.5 with defaults. Yaw builds on the camera's current
        // yaw when Full360 is on, else on the fixed currentAngle. Roll is limited to ±15 degrees.
        Quaternion calculatedValue = Quaternion.Euler(new Vector3(Mathf.Clamp(x * Mathf.Rad2Deg, -angleVerticalMax, angleVerticalMax/2), (Full360 ? rot.eulerAngles.y : currentAngle) + -z * Mathf.Rad2Deg, Mathf.Clamp(roll, -15, 15)));

        // At 60 fps this closes about 8% of the gap per frame.
        rot = Quaternion.Slerp(rot, calculatedValue, 5 * Time.deltaTime);

        cam.transform.position = cam.target.position + interpose;

        if (e.canMove)
        {
            cam.transform.rotation = rot;
        }
        else
        {
            cam.transform.rotation = e.transform.rotation;
        }
    }
}
