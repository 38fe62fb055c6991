/*
 * Drives a flamethrower's particles and audio on each physics step from the shared
 * VariableHolder's fireReference flag. previousFire records the last state applied, so emission
 * rates and audio settings are written only when the state switches between firing (1) and idle
 * (0). Aiming, flame length and the flame transform's pose are refreshed on every firing step.
 */
using UnityEngine;

[System.Serializable]
public class FlameThrow : MonoBehaviour
{

	public bool thirdPerson;
	
	public float distance;
	
	public VariableHolder vh;
	
	public Transform aimObject;
	
	public ParticleSystem fireFlame;
	
	public ParticleSystem flameInitial;
	
	public ParticleSystem smallSparks;
	
	public Transform flameParent;
	
	public Transform flameTransform;
	
	bool activate;
	
	
	/// <summary>
	/// -1 matches neither state, so the first FixedUpdate applies one of them.
	/// </summary>
	int previousFire = -1;

    public virtual void FixedUpdate()
    {
		
		if(vh.controlObjects.fireReference)
		{
		
			if(!thirdPerson)
        		fireFlame.transform.LookAt(aimObject);
        		
        	if(previousFire != 1)
        	{
	        	flameInitial.emissionRate = 25;
				smallSparks.emissionRate = 4;
				fireFlame.emissionRate = 120;
        		audio.volume = 1;
				audio.pitch = 2;
				previousFire = 1;
			
			}
		
			distance = Vector3.Distance(transform.position, aimObject.position);
			
			// Lifetime scales with distance to the aim point: 10 units gives 0.7 s. From 17 units
			// on it is fixed at 1 s.
			if(distance < 17)
	            fireFlame.startLifetime = distance * 0.07f;
	        else
	        	fireFlame.startLifetime = 1f;
        
        	if(flameParent)
        	{
		        flameTransform.position = flameParent.position;
		        flameTransform.rotation = flameParent.rotation;
        	}
        	fireFlame.Play();
        }
        else
        {
        	
        	if(previousFire != 0)
        	{
	        	flameInitial.emissionRate = 0f;
				smallSparks.emissionRate = 0;
				fireFlame.emissionRate = 0;
				audio.volume = 0.05f;
				audio.pitch = 1.5f;
	        	
	        	if(flameParent)
	        		if(fireFlame.isPlaying)
		            	fireFlame.Stop();
	            
	            previousFire = 0;
	        }
        
        }
        
        // Audio is restarted whenever it stops, so it keeps sounding at idle volume too.
        if(!audio.isPlaying)
        	audio.Play();
    }
}
