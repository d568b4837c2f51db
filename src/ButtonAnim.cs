/*
 * Swaps a material's main texture to show a button press: the first texture at rest, the second
 * while the linked SimpleButton is pressed, and the first again on release.
 */
using UnityEngine;

public class ButtonAnim : MonoBehaviour
{
	public SimpleButton AnimButton;
	public Texture[] AnimTextures;
	public Material AnimMaterial;
	
	// Use this for initialization
	void Start ()
	{
		AnimButton.OnMouseClicked += OnMouseDown;
		AnimButton.OnMouseReleased += OnMouseUp;
		if (AnimMaterial == null)
		{
			// Without an assigned material, the object's own renderer material is used.
			AnimMaterial = this.renderer.material;	
		} 
		if (AnimTextures.Length > 0 && AnimTextures[0] != null)
		{
			AnimMaterial.mainTexture = AnimTextures[0];
		}
	}
	
	private void OnMouseDown()
	{
		if (AnimTextures.Length > 1 && AnimTextures[1] != null)
		{
			AnimMaterial.mainTexture = AnimTextures[1];
		}	
	}
	
	private void OnMouseUp()
	{
		if (AnimTextures.Length > 1 && AnimTextures[0] != null)
		{
			AnimMaterial.mainTexture = AnimTextures[0];
		}
	}
}
