using UnityEngine;

[RequireComponent (typeof(ParticleSystemRenderer))]
public class WFX_ParticleMeshBillboard : MonoBehaviour
{
	Mesh mesh;
	Vector3[] vertices, rvertices;
	
	/// <summary>
	/// The mesh is cloned so that rewriting its vertices never touches the shared mesh asset used
	/// by other renderers.
	/// </summary>
	void Awake ()
	{
		//Copy ("clone") current mesh
		mesh = (Mesh)Object.Instantiate(gameObject.GetComponent<ParticleSystemRenderer>().mesh);
		//Set current to the "clone"
		gameObject.GetComponent<ParticleSystemRenderer>().mesh = mesh;
		//Copy original vertices
		vertices = new Vector3[mesh.vertices.Length];
		// The original vertices are kept so every frame rotates from them, and rotations never
		// accumulate.
		for(int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = mesh.vertices[i];
		}
		rvertices = new Vector3[vertices.Length];
	}
	
	//Called if this object is rendered by a camera.
	void OnWillRenderObject ()
	{
		//We have to do this check because its called before Awake() is called
		if(mesh == null || Camera.current == null)
			return;
		//in this method we "rotate" the particle mesh (quad) by the camera's up & forward vector
		Quaternion campos = Quaternion.LookRotation(Camera.current.transform.forward, Camera.current.transform.up);
		// The inverse object rotation cancels the transform's own rotation, so the quad ends up
		// oriented by the camera alone.
		Quaternion invobj = Quaternion.Inverse(transform.rotation);
		for(int i = 0; i < rvertices.Length; i++)
		{
			rvertices[i] = campos * vertices[i];
			rvertices[i] = invobj * rvertices[i];
		}
		mesh.vertices = rvertices;
	}
}
