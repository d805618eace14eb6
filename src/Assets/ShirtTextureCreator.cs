/*
 * Builds a shirt texture. It sets shirt and skin textures on quads and shows the sponsor-logo
 * layout whose child count equals the number of logos. It then renders the attached camera once
 * into a RenderTexture, which is exposed through RenderedTextureReference. The work runs only once
 * until Reset. After the app resumes from pause, the camera re-renders if the texture's contents
 * were lost.
 */
using UnityEngine;

public class ShirtTextureCreator : MonoBehaviour {

    public Renderer ShirtQuad;
    public Renderer SkinQuad;
    public Material TargetMaterial;
    public MaterialPropertyBlock RenderedTextureReference;
    public GameObject[] PlacementsByCount;

    private bool Created = false;
    private RenderTexture TargetTexture;

    public void Reset()
    {
        Created = false;    
    }

    public void CreateTexture(Texture shirtTexture, Texture skinTexture, Sprite[] sponsorLogos)
    {
        // Only Reset clears this flag; the existing TargetTexture is reused on rebuild.
        if (Created)
            return;
        MaterialPropertyBlock matBlock = new MaterialPropertyBlock();

        if (shirtTexture != null)
        {
            matBlock.AddTexture("_MainTex", shirtTexture);
            this.ShirtQuad.SetPropertyBlock(matBlock);
        }
        else
        {
            // Without a shirt texture, the quad's material texture sets the render size below.
            shirtTexture = this.ShirtQuad.material.mainTexture;
        }

        if (skinTexture != null)
        {
            matBlock.AddTexture("_MainTex", skinTexture);
            this.SkinQuad.SetPropertyBlock(matBlock);
            this.SkinQuad.gameObject.SetActive(true);
        }
        else
        {
            this.SkinQuad.gameObject.SetActive(false);
        }

        GameObject placement = null;
        int i;
        // Enables the first layout whose child count matches and disables the earlier ones.
        for (i = 0; i < PlacementsByCount.Length; i++)
        {
            bool correctSize = PlacementsByCount[i].transform.childCount == sponsorLogos.Length;
            if (correctSize)
            {
                PlacementsByCount[i].SetActive(true);
                placement = PlacementsByCount[i];
                break;
            }
            else
            {
                PlacementsByCount[i].SetActive(false);
            }
        }
        // After a break, i is the match, so it is skipped. With no match, i is already past the
        // end and nothing else runs.
        i++; //increment so next place does not match
        for (; i < PlacementsByCount.Length; i++)
        {
            PlacementsByCount[i].SetActive(false);
        }

        if (placement != null)
        {
            // Includes inactive children; logos are assigned in hierarchy order.
            SpriteRenderer[] renders = placement.GetComponentsInChildren<SpriteRenderer>(true);
            for (i = 0; i < sponsorLogos.Length; ++i)
            {
                renders[i].sprite = sponsorLogos[i];
            }
        }

        if (TargetTexture == null)
        {
            // Same size as the shirt texture, with no depth buffer and the RGB565 format.
            TargetTexture = new RenderTexture(shirtTexture.width, shirtTexture.height, 0, RenderTextureFormat.RGB565);
            TargetTexture.wrapMode = TextureWrapMode.Repeat;
            TargetTexture.generateMips = false;
        }
        if (RenderedTextureReference == null)
        {
            RenderedTextureReference = new MaterialPropertyBlock();
        }
        RenderedTextureReference.AddTexture("_MainTex", TargetTexture);

        UpdateTexture();

        Created = true;
    }

    private void UpdateTexture()
    {
        // The camera is enabled only for this manual Render and then disabled, so it does not
        // render every frame.
        Camera cam = this.GetComponent<Camera>();
        cam.enabled = true;
        cam.targetTexture = TargetTexture;
        cam.Render();
        cam.targetTexture = null;
        cam.enabled = false;
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
            return;

        if (!Created)
            return;

        // A delay of 0 runs the check on a later frame rather than inside the pause callback.
        Invoke("CheckTextureAfterResume", 0f);
    }

    private void CheckTextureAfterResume()
    {
        // IsCreated is false once the GPU copy has been lost; re-rendering restores the content.
        if (!TargetTexture.IsCreated())
        {
            Debug.Log("Recreating lost shirt texture after pause");

            UpdateTexture();
        }
    }

    [ContextMenu("Release Texture")]
    public void DiscardTexture()
    {
        // Created stays true, so CreateTexture will not rebuild until Reset is called.
        if (TargetTexture != null)
            TargetTexture.Release();
    }
}
