/*
 * Rewrites the UVs of a UI graphic's first four vertices so the texture covers the full width but
 * only the vertical band from TargetTransform's anchorMin.y to anchorMax.y. It also runs in the
 * editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FishCaughtMeterLevelCropper: MonoBehaviour, IMeshModifier
{
	public RectTransform TargetTransform;
	
	public void ModifyMesh(VertexHelper verts)
	{
		// Meshes with fewer than four vertices are left as they are.
		if(verts.currentVertCount < 4)
			return;
		
		float minY = TargetTransform.anchorMin.y;
		float maxY = TargetTransform.anchorMax.y;
		
		UIVertex vertex = new UIVertex();
		verts.PopulateUIVertex(ref vertex, 0);
		// Uses Unity UI quad order: bottom-left, top-left, top-right, bottom-right.
		vertex.uv0 = new Vector2(0f, minY);
		verts.SetUIVertex(vertex, 0);
		
		verts.PopulateUIVertex(ref vertex, 1);
		vertex.uv0 = new Vector2(0f, maxY);
		verts.SetUIVertex(vertex, 1);
		
		verts.PopulateUIVertex(ref vertex, 2);
		vertex.uv0 = new Vector2(1f, maxY);
		verts.SetUIVertex(vertex, 2);
		
		verts.PopulateUIVertex(ref vertex, 3);
		vertex.uv0 = new Vector2(1f, minY);
		verts.SetUIVertex(vertex, 3);
	}
	
	void Start()
	{
		if(TargetTransform == null)
			TargetTransform = GetComponent<RectTransform>();
	}

	[System.Obsolete]
	public void ModifyMesh (Mesh mesh)
	{
	}
}
