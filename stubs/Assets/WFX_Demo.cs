// Stand-in for the particle-effects asset's demo controller: spawns a copy of its current effect.
using UnityEngine;

public class WFX_Demo : MonoBehaviour
{
	public GameObject[] ParticleExamples;
	int exampleIndex;

	public GameObject spawnParticle()
	{
		if (ParticleExamples.Length == 0) return null;
		return (GameObject)Instantiate(ParticleExamples[exampleIndex % ParticleExamples.Length]);
	}
}
