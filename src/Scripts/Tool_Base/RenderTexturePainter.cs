/*
 * Init must run before any painting; Start calls it when isAutoInit is set. It sizes the canvas,
 * builds a quad if the MeshFilter has no mesh, creates the CPU texture, the render texture and
 * both materials, and fills the canvas through ResetCanvas. Drawing stamps the brush along the
 * segment from the last position, ClickDraw stamps any texture once, and EndDraw ends the segment
 * chain. Every paint call ends with Apply and a GPU copy into renderTexture. Stamp does all the
 * blending per pixel on the CPU, and Tint samples any texture scaled to the canvas size.
 */
using UnityEngine;

/*******
 * 网格上的画布：像素保存在内存里（m_canvas），每次绘画后拷贝到 renderTexture 显示
 * Scribble：画布开始是透明的，画笔画出 sourceTexture
 * Earaser：画布开始就是 sourceTexture，画笔（isErase）擦掉 alpha
 * 网格按 100 像素一个单位，屏幕坐标 -> 世界坐标 -> 网格本地坐标 -> 画布像素
 */
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class RenderTexturePainter : MonoBehaviour {
    public enum PaintType {
        Scribble,
        Earaser
    }

    public PaintType paintType = PaintType.Scribble;
    public Texture2D sourceTexture;
    /// <summary>
    /// Optional mask: its alpha, scaled to the canvas, multiplies the brush strength per pixel, so
    /// paint or erasing lands only where the mask is opaque.
    /// </summary>
    public Texture2D maskTexture;
    public Texture2D penTex;
    public Shader paintShader;
    public Shader scribbleShader;
    /// <summary>
    /// When this is set and a sourceTexture exists, Init replaces canvasWidth and canvasHeight with
    /// the source's size.
    /// </summary>
    public bool useSourceTexSize = true;
    public int canvasWidth = 512;
    public int canvasHeight = 512;
    public Color penColor = Color.white;
    public Color canvasColor = Color.white;
    /// <summary>
    /// Scales the pen in canvas pixels; a 64-pixel pen at 0.5 stamps a 32 by 32 area.
    /// </summary>
    public float brushScale = 1;
    /// <summary>
    /// Init forces this on for Earaser canvases, and a Scribble canvas erases too when it is set.
    /// </summary>
    public bool isErase;
    public bool isAutoInit = true;
    public bool isAutoDestroy;
    public string sortingLayerName = "Default";
    public int sortingOrder;

    [HideInInspector] public Material penMat;
    [HideInInspector] public Material canvasMat;
    [HideInInspector] public RenderTexture renderTexture;

    private Texture2D m_canvas;
    private MeshFilter m_meshFilter;
    private Mesh m_mesh;
    /// <summary>
    /// Kept apart from canvasMat so a value set before Init is pushed into the material by Init.
    /// </summary>
    private float m_canvasAlpha = 1;
    private bool m_isDrawing;
    private Vector2 m_lastPos;

    public bool isInited { get; private set; }

    public Texture2D canvasTexture {
        get { return m_canvas; }
    }

    public float canvasAlpha {
        get { return m_canvasAlpha; }
        set {
            m_canvasAlpha = value;
            if(canvasMat) {
                canvasMat.SetFloat("_Alpha", value);
            }
        }
    }

    void Start() {
        if(isAutoInit && !isInited) {
            Init();
        }
    }

    void OnDestroy() {
        if(isAutoDestroy && renderTexture) {
            Destroy(renderTexture);
        }
        Destroy(m_canvas);
        Destroy(penMat);
        Destroy(canvasMat);
        Destroy(m_mesh);
    }

    public void Init() {
        if(useSourceTexSize && sourceTexture) {
            canvasWidth = sourceTexture.width;
            canvasHeight = sourceTexture.height;
        }
        m_meshFilter = GetComponent<MeshFilter>();
        if(!m_meshFilter) {
            m_meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        if(m_meshFilter.sharedMesh == null) {
            // Each half-extent is 0.005 units per pixel; a 512-pixel canvas gives a quad from
            // −2.56 to 2.56.
            float w = canvasWidth * 0.005f, h = canvasHeight * 0.005f;
            m_meshFilter.sharedMesh = m_mesh = new Mesh();
            m_mesh.vertices = new Vector3[] { new Vector3(-w, -h, 0), new Vector3(w, -h, 0), new Vector3(w, h, 0), new Vector3(-w, h, 0) };
            m_mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            // Triangles 0-3-2 and 0-2-1 wind clockwise seen from −z, so the quad faces a camera
            // looking along +z.
            m_mesh.triangles = new int[] { 0, 3, 2, 0, 2, 1 };
        }
        m_canvas = new Texture2D(canvasWidth, canvasHeight, TextureFormat.ARGB32, false);
        renderTexture = new RenderTexture(canvasWidth, canvasHeight, 0);
        penMat = new Material(paintShader ? paintShader : Shader.Find("RenderTexturePainter/Paint"));
        canvasMat = new Material(scribbleShader ? scribbleShader : Shader.Find("RenderTexturePainter/Scribble"));
        canvasMat.mainTexture = renderTexture;

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if(!meshRenderer) {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        meshRenderer.sharedMaterial = canvasMat;
        meshRenderer.sortingOrder = sortingOrder;
        meshRenderer.sortingLayerName = sortingLayerName;

        canvasAlpha = m_canvasAlpha;
        // This runs before ResetCanvas, so an Earaser canvas starts as the tinted source and every
        // stamp on it erases.
        isErase = isErase || paintType == PaintType.Earaser;
        isInited = true;
        ResetCanvas();
    }

    public void ResetCanvas() {
        // The array is left at default values, so a Scribble canvas starts with every pixel
        // (0,0,0,0), fully transparent.
        Color[] pixels = new Color[m_canvas.width * m_canvas.height];
        if(paintType == PaintType.Earaser) {
            for(int i = 0; i < pixels.Length; i++) {
                // i runs row by row from the bottom row, the order SetPixels expects; with width
                // 512, i = 1030 is x 6, y 2.
                pixels[i] = Tint(sourceTexture, i % m_canvas.width, i / m_canvas.width, canvasColor);
            }
        }
        m_canvas.SetPixels(pixels);
        m_canvas.Apply();
        Graphics.CopyTexture(m_canvas, renderTexture);
    }

    // 画笔从上一次的位置连到这次的位置，按笔刷 1/4 的间距补点
    public void Drawing(Vector3 screenPos, Camera camera = null) {
        if(!isInited) return;
        Vector2 pos = ScreenToCanvas(screenPos, camera);
        Vector2 from = m_isDrawing ? m_lastPos : pos;
        // For example, a 64-pixel pen at scale 1 spaces stamps 16 pixels apart, so a 40-pixel move
        // takes ceil(2.5) = 3 stamps.
        float step = Mathf.Max(1, penTex.width * brushScale * 0.25f);
        int count = Mathf.CeilToInt(Mathf.Max(1, Vector2.Distance(from, pos) / step));
        // i starts at 1, so the previous end point isn't stamped again. The first call of a stroke
        // has from equal to pos and stamps once there.
        for(int i = 1; i <= count; i++) {
            Stamp(Vector2.Lerp(from, pos, i / (float)count), penTex, brushScale, false);
        }
        m_lastPos = pos;
        m_isDrawing = true;
        m_canvas.Apply();
        Graphics.CopyTexture(m_canvas, renderTexture);
    }

    // 把一张贴图（比如另一块画布的 renderTexture）按自己的颜色印到画布上；mat 是画这张贴图的材质
    public void ClickDraw(Vector3 screenPos, Camera camera, Texture pen, float penScale, Material mat) {
        if(!isInited) return;
        // A Texture2D is read directly; any other texture is treated as a RenderTexture and read
        // back into a temporary Texture2D.
        Texture2D penPixels = pen as Texture2D;
        if(penPixels == null) {
            penPixels = new Texture2D(pen.width, pen.height, TextureFormat.ARGB32, false);
            // The active render texture is saved and restored, so the read leaves the rendering
            // state as it was.
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = pen as RenderTexture;
            penPixels.ReadPixels(new Rect(0, 0, pen.width, pen.height), 0, 0);
            RenderTexture.active = active;
        }
        Stamp(ScreenToCanvas(screenPos, camera), penPixels, penScale, true);
        if(penPixels != pen) {
            // Only the temporary copy is destroyed, never the caller's texture.
            Destroy(penPixels);
        }
        m_canvas.Apply();
        Graphics.CopyTexture(m_canvas, renderTexture);
    }

    public void EndDraw() {
        m_isDrawing = false;
    }

    public Vector2 ScreenToCanvas(Vector3 screenPos, Camera camera) {
        if(camera == null) {
            camera = Camera.main;
        }
        // ScreenToWorldPoint takes screenPos.z as the distance from the camera; with an
        // orthographic camera, x and y don't depend on it.
        Vector3 local = transform.InverseTransformPoint(camera.ScreenToWorldPoint(screenPos));
        Vector3[] vertices = m_meshFilter.sharedMesh.vertices;
        // The bounds come from the mesh actually in use, so a mesh already on the MeshFilter maps
        // too. On the 512-pixel quad, local x 0 maps to pixel 256. A point off the mesh falls
        // outside 0 to width.
        Vector2 min = vertices[0], max = vertices[0];
        foreach(Vector3 v in vertices) {
            min = new Vector2(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y));
            max = new Vector2(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y));
        }
        return new Vector2((local.x - min.x) / (max.x - min.x) * m_canvas.width, (local.y - min.y) / (max.y - min.y) * m_canvas.height);
    }

    public Color SourceColor(int x, int y) {
        return Tint(sourceTexture, x, y, Color.white);
    }

    /// <summary>
    /// Centres a pw by ph area on pos, clips it to the canvas and samples the pen by nearest pixel
    /// in integer steps. For a 64-pixel pen at scale 0.5, pw is 32, and canvas column x0 + 10 reads
    /// pen column 10 × 64 / 32 = 20.
    /// </summary>
    private void Stamp(Vector2 pos, Texture2D pen, float scale, bool penColors) {
        int w = m_canvas.width, h = m_canvas.height;
        int pw = Mathf.RoundToInt(Mathf.Max(1, pen.width * scale)), ph = Mathf.RoundToInt(Mathf.Max(1, pen.height * scale));
        int x0 = Mathf.RoundToInt(pos.x - pw * 0.5f), y0 = Mathf.RoundToInt(pos.y - ph * 0.5f);
        for(int y = Mathf.Clamp(y0, 0, h); y < Mathf.Clamp(y0 + ph, 0, h); y++) {
            for(int x = Mathf.Clamp(x0, 0, w); x < Mathf.Clamp(x0 + pw, 0, w); x++) {
                Color p = pen.GetPixel((x - x0) * pen.width / pw, (y - y0) * pen.height / ph);
                float a = p.a * (maskTexture ? Tint(maskTexture, x, y, Color.white).a : 1);
                Color d = m_canvas.GetPixel(x, y);
                if(isErase) {
                    // Erasing only lowers alpha and keeps the colour; strength 0.25 on alpha 1
                    // leaves 0.75.
                    d.a *= 1 - a;
                } else {
                    Color c = penColors ? p : Tint(sourceTexture, x, y, penColor);
                    // When the source is the colour, its alpha also limits the strength, so
                    // transparent source areas take no paint.
                    if(!penColors) a *= c.a;
                    // The stamp is blended over the canvas: a = 0.5 over d.a = 0.5 gives outA
                    // 0.75, with weight s = 2/3 for the new colour and k = 1/3 for the old.
                    float outA = a + d.a * (1 - a);
                    // outA is 0 only when neither the stamp nor the pixel has alpha; skipping
                    // avoids dividing by zero and leaves the pixel unchanged.
                    if(outA > 0) {
                        float s = a / outA, k = d.a * (1 - a) / outA;
                        d = new Color(c.r * s + d.r * k, c.g * s + d.g * k, c.b * s + d.b * k, outA);
                    }
                }
                m_canvas.SetPixel(x, y, d);
            }
        }
    }

    private Color Tint(Texture2D tex, int x, int y, Color tint) {
        if(!tex) return tint;
        // A 256-pixel source on a 512-pixel canvas is read at x × 256 / 512, that is x / 2; a
        // missing texture yields the tint itself.
        Color c = tex.GetPixel(x * tex.width / m_canvas.width, y * tex.height / m_canvas.height);
        return new Color(c.r * tint.r, c.g * tint.g, c.b * tint.b, c.a * tint.a);
    }
}
