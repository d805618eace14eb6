using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Graphic))]
[ExecuteInEditMode]
public class SaturationBrightnessContrast : MonoBehaviour, UnityEngine.UI.IMaterialModifier
{
	[Range(0, 1)]
	public float Saturation = 0.5f;
	[Range(0, 1)]
	public float Brightness = 0.5f;
	[Range(0, 1)]
	public float Contrast = 0.5f;
	
	private Material LocalInstance;
	private Material LastBaseMaterial; 
	
	void Start()
	{
	}
	
	public Material GetModifiedMaterial(Material baseMaterial)
	{
		if (!enabled)
		{
			return baseMaterial;
		}
		
		if (LocalInstance == null || baseMaterial != LastBaseMaterial)
		{
			//We try to avoid allocating new materials because garbage collection is expensive.
			//If the incoming material is completley different from the one we used to create the instance, proceed.
			if (LocalInstance != null)
			{
				Destroy(LocalInstance);
			}
			LocalInstance = new Material(baseMaterial);
			LastBaseMaterial = baseMaterial;
		}
		
		LocalInstance.SetFloat("_Saturation", Saturation);
		LocalInstance.SetFloat("_Brightness", Brightness);
		LocalInstance.SetFloat("_Contrast", Contrast);
		
		return LocalInstance;
	}
	
	public void Refresh()
	{
		GetComponent<UnityEngine.UI.Graphic>().SetMaterialDirty();
	}
	
	void OnEnable()
	{
		Refresh();	
	}
	
	void OnDisable()
	{
		Refresh();	
	}
	
	void OnDestroy()
	{
		if (LocalInstance)
		{
			DestroyImmediate(LocalInstance);
		}
	}
	
}
