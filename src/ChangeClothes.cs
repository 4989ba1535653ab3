/*
 * On start, downloads a necklace PNG from streaming assets and applies it to a named skin region
 * through the inherited ChangeRegionSkin. Each frame, Update reassigns the stored texture as the
 * main texture of the returned material.
 */
using System.Collections;
using UnityEngine;
using Spine;

public class ChangeClothes : ChangeSkin
{
    private Material mat;
	private Texture2D tex;

	private void Start()
    {	
		int necklaceIndex = 9;
		string url = ResManager.streamingAssetPath + "dress/necklace/" + necklaceIndex + ".png";
		StartCoroutine(LoadTexture(url, "切图/necklace1"));
	}

	private IEnumerator LoadTexture(string url, string skinName, System.Action callBack = null)
	{
		WWW www = new WWW(url);
		yield return www;
		if (www.isDone)
		{
			Texture2D tex = www.textureNonReadable;
			this.tex = tex;
			mat = ChangeRegionSkin(skinName, tex);
		}
		if (callBack != null)
			callBack();
		www.Dispose();
	}

	private void Update()
	{
		// Does nothing until LoadTexture has stored both a material and a texture.
		if (mat && tex)
		{
			mat.mainTexture = tex;
		}
	}
}
