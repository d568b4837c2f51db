/*
 * Loads Textures/TextureName from Resources into this renderer's main texture on every enable.
 */
using UnityEngine;

public class LoadResourceTexture : MonoBehaviour 
{
    public string TextureName = string.Empty;

    private void OnEnable()
    {
        renderer.material.mainTexture = Resources.Load("Textures/" + TextureName,
            typeof(Texture2D)) as Texture;
    }
}
