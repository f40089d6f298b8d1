using UnityEngine;

public class SHMUPMovement : IMovement
{
    public float jumpHeight = 8f;
    public float jumpApexTime = 0.4f;

    float gravity; // The equation v = u + gt
    float jumpVelocity; // Same thing as above but with the a and u reversed so v = at + u

    Vector3 movedir;

    public SHMUPMovement() : base()
    {
        CalculateForces();
    }

    void CalculateForces()
    {
        // Derived from h = -g*t^2/2 at the apex, so g = -2h/t^2; with h 8 and t 0.4 gravity is
        // -100 and jumpVelocity is 100*0.4 = 40.
        gravity = -(2f * jumpHeight) / Mathf.Pow(jumpApexTime, 2f);
        jumpVelocity = Mathf.Abs(gravity) * jumpApexTime;
    }

    public void Move(Entity e)
    {
        // A jump starts only from the ground, and the flag is cleared so one press gives one jump.
        if (e.jumping && !e.inAir)
        {
            e.jumping = false;
            movedir.y = jumpVelocity;
            e.anim.SetTrigger("Jump");
        }

        //otherwise accumulate gravity

        movedir.y += gravity * Time.deltaTime;

        e.ccont.Move(movedir * Time.deltaTime);

        // The ray reaches only stepOffset below the origin and skips the layer numbered by
        // GroundLayerCheck, since the mask is inverted.
        e.inAir = !Physics.Raycast(new Ray(e.transform.position, Vector3.down),e.ccont.stepOffset, ~(1<<(int)e.GroundLayerCheck));

        if (!e.inAir)
        {
            // Clearing vertical speed on landing keeps gravity from piling up while grounded.
            movedir.y = 0; //Assumed Grounded.
        }

    }

    public Vector3 GetMovementVector()
    {
        return Vector3.zero;
    }
}
