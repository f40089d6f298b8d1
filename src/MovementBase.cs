/*
 * Base ScriptableObject for the movement types: Move does nothing by default and GetMovementVector
 * returns the public MovementVector. The static Create methods build each movement with
 * ScriptableObject.CreateInstance and apply whatever setup it needs before use.
 */
using UnityEngine;
using System.Xml.Serialization;


/// <summary>
/// Base class for movements.
/// 
/// Contains IMovement for ease of use.
/// Has Create methods to allow for easier access.
/// </summary>
public class MovementBase : ScriptableObject, IMovement 
{
	public Vector3 MovementVector = Vector3.zero;


	public virtual void Move(Entity e) { }

	public virtual Vector3 GetMovementVector() 
	{
		return MovementVector;
	}

	#region Create Movements
	public static AI_IdleMovement CreateIdle() 
	{
		// Gravity is on by default.
		return CreateIdle(true);
	}
	
	public static AI_IdleMovement CreateIdle(bool gravityOn)
	{
		AI_IdleMovement idle = ScriptableObject.CreateInstance<AI_IdleMovement>();
        
        idle.gravity = gravityOn;

		return idle;
	}
	
	public static AI_WanderMovement CreateWander()
	{
		return ScriptableObject.CreateInstance<AI_WanderMovement>();
	}
	
	public static AI_PatrolMovement CreatePatrol()
	{
		return ScriptableObject.CreateInstance<AI_PatrolMovement>();
	}
	
	public static AI_VehicleMovement CreateVehicle(Entity e)
	{
		AI_VehicleMovement moveBase = ScriptableObject.CreateInstance<AI_VehicleMovement>();

        // The entity is set before InitParticles, because InitParticles only collects particle
        // systems when an entity is present.
        moveBase.setE(e);

        moveBase.InitParticles();

		return moveBase;
	}
	
	public static JoystickMovement CreateJoystick()
	{
		return ScriptableObject.CreateInstance<JoystickMovement>();
	}

	public static TiltMovement CreateTilt(OrbitCameraMode driver)
	{
		TiltMovement tilt = ScriptableObject.CreateInstance<TiltMovement>();
        tilt.SetDriver(driver);

		return tilt;
	}
	
	public static FirstPersonMovement CreateFirstPerson()
	{
		return ScriptableObject.CreateInstance<FirstPersonMovement>();
	}


	public static TopStickMovement CreateTopStick()
	{
		return ScriptableObject.CreateInstance<TopStickMovement>();
	}
	#endregion
}
