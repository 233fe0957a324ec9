/*
 * One slot of a RewindUnit's history: transform, rigidbody motion, an optional clip marker with
 * its play mode, a creation mark and a user value.
 */
using UnityEngine;

[System.Serializable()]
public class RewindTimeData
{
	public Vector3 Position;
	public Quaternion Rotation;
	public Vector3 Scale;
	
	public enum PlayState { Play = 0, CrossFade }
	
	public Vector3 RBVelocity;
	public Vector3 RBAngularVelocity;
	public float RBVelocityMagnitude;
	
	public string AnimationPoint;
	public PlayState AnimationPlayState;
	
	public bool JustInstantiated;
	
	public float userFloat = 1.0f;
}
