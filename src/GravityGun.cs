/*
 * Turns a MachineGun into a charge-and-release weapon. While fire is held, Update calls Charge,
 * which raises `mg.variableHolder.charging` toward 1, shakes and pulls back the gun in first
 * person, and fades in a charging glow. Releasing with a charge above 0.1 calls GravityGunFire,
 * which briefly enables `mg.canFire`, fires once and asks VariableHolder for a push scaled by the
 * charge. Setup runs on the first Update that finds a VariableHolder, and a charging value of -1
 * makes Update clear the glow and reset it to 0.
 */
using UnityEngine;

[System.Serializable]
public class GravityGun : MonoBehaviour
{
	
	public MachineGun mg;
	
	public AudioClip chargingAudio;
	public Material chargingMaterial;
	public Transform chargingObject;

	Quaternion defaultRot;
	Vector3 defaultPos;

	Color chargingColor;
	
	float updateRate = 0.05f;
	float nextUpdateTime;
	
	Quaternion rot;
	
	Material chargingMateriaTemp;
	
	bool setupDone;
	
	public virtual void Setup()
	{
		print("Setup Gravity Gun");
		
		// mg.canFire is kept false except during GravityGunFire; Update also forces it false while
		// charge is below 0.1.
		mg.canFire = false;
		
		defaultRot = transform.localRotation;
		defaultPos = transform.localPosition;
		
		chargingColor = chargingMaterial.GetColor("_TintColor");
		
		// A private copy of the material goes on the charging object's children, so alpha changes
		// affect only this gun's glow.
		chargingMateriaTemp = (Material)Instantiate(chargingMaterial);
		
		for(int i = 0; i < chargingObject.childCount; i++)
			chargingObject.GetChild(i).renderer.material = chargingMateriaTemp;
		
		chargingMateriaTemp.SetColor("_TintColor", new Color(chargingColor.r, chargingColor.g, chargingColor.b, 0));
	}
	
	public virtual void Update()
	{
		if (!mg.variableHolder) // Don't proceed if null
			return;
			
		if (!setupDone) {
			Setup ();
			setupDone = true;
		}
		
		if(mg.variableHolder.charging == -1)
		{
	        chargingMateriaTemp.SetColor("_TintColor", new Color(chargingColor.r, chargingColor.g, chargingColor.b, 0));
			mg.variableHolder.charging = 0;
		}
			
		if (mg.variableHolder.controlObjects.fireReference)
		{
			Charge ();
		}
		else
		{
			// A release fires only if the charge passed 0.1; the charge is then cleared and the
			// gun eases back to its rest pose.
			if(mg.variableHolder.charging > 0.1f)
				GravityGunFire ();
			
			mg.variableHolder.charging = 0;
			if(!mg.thirdPerson)
			{
				transform.localRotation = Quaternion.Slerp(transform.localRotation, defaultRot, Time.deltaTime * 20);
				transform.localPosition = Vector3.Lerp(transform.localPosition, defaultPos, Time.deltaTime * 20);
			}
		}
		
		if(mg.variableHolder.charging < 0.1f)
			mg.canFire = false;	
	}
	
	public virtual void Charge()
	{
		// Charge grows by 0.65 per second, so reaching 1 takes about 1.5 s, and the last step can
		// overshoot 1 slightly.
		if(mg.variableHolder.charging < 1)
			mg.variableHolder.charging += Time.deltaTime * 0.65f;
		
		if(mg.variableHolder.charging > 0)
		{
			if(!mg.audioSource.isPlaying || mg.audioSource.clip != chargingAudio)
			{
				mg.audioSource.clip = chargingAudio;
				mg.audioSource.Play();
			}
			
			mg.audioSource.pitch = mg.variableHolder.charging;
			
	        // A new random shake target, up to charging/2 degrees per axis, is picked every 0.05
	        // s, and the catch-up clamp drops missed intervals.
	        if (Time.time - updateRate > nextUpdateTime) nextUpdateTime = Time.time - Time.deltaTime;
	        while (nextUpdateTime < Time.time)
	        {
				rot = Quaternion.Euler(Random.insideUnitSphere * mg.variableHolder.charging/2f) * transform.localRotation;
		        nextUpdateTime += updateRate;
			}
					
			if(!mg.thirdPerson)
			{		
				transform.localRotation = Quaternion.Slerp(transform.localRotation, rot, Time.deltaTime * mg.variableHolder.charging * 20);
	        									
				// At full charge the gun is pulled back by 1/55 unit from its rest z.
				float tempZ = defaultPos.z - mg.variableHolder.charging / 55f;
				
				float Fwd = Mathf.Lerp(transform.localPosition.z, tempZ, Time.deltaTime * mg.variableHolder.charging * 2);
				
				transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, Fwd);
			}
	
			chargingMateriaTemp.SetColor("_TintColor", new Color(chargingColor.r,chargingColor.g,chargingColor.b, mg.variableHolder.charging));		
			
			
			chargingObject.localEulerAngles = new Vector3(chargingObject.localEulerAngles.x, chargingObject.localEulerAngles.y + Time.deltaTime * 80, chargingObject.localEulerAngles.z);
		}
	}
	
	public virtual void GravityGunFire()
	{	
		mg.audioSource.pitch = 1;
		mg.canFire = true;
		mg.Fire (false);
		mg.canFire = false;

		chargingMateriaTemp.SetColor ("_TintColor", new Color (chargingColor.r, chargingColor.g, chargingColor.b, 0));

		// The push point is 10 units ahead of the gun; the charge is passed along before being
		// reset to 0.
		Vector3 tempPos = transform.position + transform.forward * 10;
		
		mg.variableHolder.AddGravityGunPush(tempPos, mg.variableHolder.charging);
		mg.variableHolder.charging = 0;

	}
}
