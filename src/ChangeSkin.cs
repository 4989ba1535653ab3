/*
 * Swaps the image on a Spine slot at runtime. It replaces the slot's current region or mesh
 * attachment with a copy that keeps the original geometry but points at a one-page atlas region
 * covering a given texture. Each swap creates a new Sprites/Default material on that page and
 * returns it, so the caller can change or destroy its texture later. Start runs a timed swap on
 * the named necklace slot of anim1. It then destroys the first texture through the returned
 * material and assigns the second.
 */
using UnityEngine;
using System.Collections;
using Spine;
using Spine.Unity;

public class ChangeSkin : MonoBehaviour {

    public SkeletonAnimator anim;

    public SkeletonAnimation anim1;

	public Sprite sprite1;

	public Sprite sprite2;

	Texture2D texture1;
	Texture2D texture2;

	/// <summary>
	/// Three one-second waits space out reading the sprite textures, the swap, and the texture
	/// change, so each step shows up on screen.
	/// </summary>
	IEnumerator Start(){
		yield return new WaitForSeconds (1f);
		texture1 = sprite1.texture;
		texture2 = sprite2.texture;
		yield return new WaitForSeconds (1f);

		Material m = CreateRegionAttachmentByTexture(anim1.skeleton.FindSlot ("切图/necklace1"), texture1);
		yield return new WaitForSeconds (1f);
        if (m.mainTexture)
        {
            // The material's main texture is texture1 at this point, so this destroys sprite1's
            // texture before texture2 is assigned.
            DestroyImmediate(m.mainTexture, false);
        }
		m.mainTexture = texture2;
       
    }

	/// <summary>
	/// Works on anim1's skeleton. The slot is made visible only when a material was created.
	/// </summary>
	public Material ChangeRegionSkin(string skinName, Texture2D texture){
		Material m = CreateRegionAttachmentByTexture(anim1.skeleton.FindSlot (skinName), texture);
		if (m)
			anim1.skeleton.FindSlot (skinName).Visible = true;
		return m;
	}

	/// <summary>
	/// Works on anim's skeleton, and the slot must currently hold a MeshAttachment.
	/// </summary>
	public Material ChangeMeshSkin(string skinName, Texture2D texture){
		Material m = CreateMeshAttachmentByTexture (anim.skeleton.FindSlot (skinName), texture);
		return m;
	}

	/// <summary>
	/// One region filling a whole one-page atlas of the texture's size, unrotated and clamped at
	/// the edges.
	/// </summary>
	AtlasRegion CreateRegion(Texture2D texture){
		AtlasRegion region = new AtlasRegion();
		region.width = texture.width;
		region.height = texture.height;
		region.originalWidth = texture.width;
		region.originalHeight = texture.height;
		region.rotate = false;
		region.page = new AtlasPage();
		region.page.name = texture.name;
		region.page.width = texture.width;
		region.page.height = texture.height;
		region.page.uWrap = TextureWrap.ClampToEdge;
		region.page.vWrap = TextureWrap.ClampToEdge;
		return region;
	}

	Material CreateRegionAttachmentByTexture (Slot slot, Texture2D texture)
	{
		if(slot == null)
			return null;
		RegionAttachment src = slot.Attachment as RegionAttachment;
		// Returns null, leaving the slot unchanged, if the slot's attachment is not a
		// RegionAttachment or no texture is given.
		if(src == null || texture == null)
			return null;
		RegionAttachment dest = new RegionAttachment(src.Name);
		dest.RendererObject = CreateRegion(texture);
		dest.Width = src.Width;
		dest.Height = src.Height;
		dest.offset = src.offset;
		dest.Path = src.Path;
		dest.X = src.X;
		dest.y = src.Y;
		dest.Rotation = src.Rotation;
		dest.ScaleX = src.ScaleX;
		dest.ScaleY = src.ScaleY;

		// UVs from (0,1) to (1,0) map the whole texture with V flipped.
		dest.SetUVs(0f, 1f, 1f, 0f, false);
		Material m = new Material(Shader.Find("Sprites/Default"));
		m.mainTexture = texture;
		(dest.RendererObject as AtlasRegion).page.rendererObject = m;
		slot.Attachment = dest;

		return m;
	}

	Material CreateMeshAttachmentByTexture (Slot slot, Texture2D texture) {
		if(slot == null)
			return null;
		MeshAttachment src = slot.Attachment as MeshAttachment;
		if(src == null || texture == null)
			return null;
		MeshAttachment dest = new MeshAttachment(src.Name);
		dest.RendererObject = CreateRegion(texture);
		dest.Path = src.Path;
		// Bones, edges, triangles, vertices and region UVs are assigned by reference, so the new
		// mesh shares these arrays with the source.
		dest.Bones = src.Bones;
		dest.Edges = src.Edges;
		dest.Triangles = src.triangles;
		dest.Vertices = src.Vertices;
		dest.WorldVerticesLength = src.WorldVerticesLength;
		dest.HullLength = src.HullLength;
		// The region covers the whole texture with V flipped. UpdateUVs then recomputes UVs from
		// the region UVs over that range.
		dest.RegionRotate = false;
		dest.RegionU = 0;
		dest.RegionV = 1;
		dest.RegionU2 = 1;
		dest.RegionV2 = 0;
		dest.RegionUVs = src.RegionUVs;
		dest.UpdateUVs();

		Material m = new Material(Shader.Find("Sprites/Default"));
		m.mainTexture = texture;
		(dest.RendererObject as AtlasRegion).page.rendererObject = m;
		slot.Attachment = dest;

		return m;
	}


}
