using UnityEngine;

[RequireComponent(typeof(Mesh))]
public class ProgressBar : MonoBehaviour {
	
	float baseX;
	float totalX;
	float texBaseX;
	float texTotalX;
	Vector3[] vertices;
	Vector2[] uvs;
	float ratio = 0;
	Mesh mesh;
	
	void Start () {
		mesh = gameObject.GetComponent<MeshFilter>().mesh;
		vertices = mesh.vertices;
		uvs = mesh.uv;
		
		// Vertices and UVs 0 and 2 are taken as the left and right edges. Only 1 and 2 move.
		baseX = vertices[0].x;
		totalX = vertices[2].x - vertices[0].x;
		texBaseX = uvs[0].x;
		texTotalX = uvs[2].x -uvs[0].x;
		
		SetRatio(ratio);
	}
	
	public void SetRatio(float rt){
		// uses the mesh bounds to set the ratio of the progress bar min-max
		
		// sets the new position
		ratio = rt;
		if(mesh != null){
			// Ratio 0 to 1. Example: baseX -1, totalX 2, ratio 0.25 puts the right edge at -0.5.
			vertices[2] = new Vector3(baseX+totalX*ratio, vertices[2].y, vertices[2].z);
			vertices[1] = new Vector3(baseX+totalX*ratio, vertices[1].y, vertices[1].z);
			
			//change the texture uvs to keep updating
			uvs[2] = new Vector3(texBaseX+texTotalX*ratio, uvs[2].y);
			uvs[1] = new Vector3(texBaseX+texTotalX*ratio, uvs[1].y);
			
			mesh.vertices = vertices;
			mesh.uv = uvs;
		}
	}
}
