/*
 * Erases makeup from one or two RenderTexturePainter canvases and then writes the erased area back
 * as a stroke. Drag begin prepares each canvas for erasing and creates a matching temporary
 * Scribble canvas over it. Every drag step draws the same screen point into both the real canvas
 * and its temporary one. On release the temporary canvas's render texture is stamped onto the real
 * canvas with erasing switched off, and then the temporary canvas is destroyed. The second canvas
 * pair is optional and follows the same steps whenever painterCanvas2 is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MakeupTool : BaseTool {
    [Space]
    [Header("Makeup Tool")]
    public RenderTexturePainter painterCanvas;
    /// <summary>
    /// Brush texture for both real canvases and, when set, for the temporary ones; when it is
    /// unset, each temporary canvas borrows its real canvas's pen.
    /// </summary>
    public Texture2D penTex;
    /// <summary>
    /// Takes precedence over sourceTexPath, which is looked up in BasePageManager.loadedTexture2D.
    /// </summary>
    public Texture2D sourceTex;
    public string sourceTexPath;

    [Header("第二个")]
    public RenderTexturePainter painterCanvas2;
    public Texture2D sourceTex2;
    public string sourceTexPath2;

    /// <summary>
    /// Temporary canvases exist only between drag begin and drag end; m_tempPainterCanvas2 is
    /// created only when painterCanvas2 is set at drag begin.
    /// </summary>
    protected RenderTexturePainter m_tempPainterCanvas;
    protected RenderTexturePainter m_tempPainterCanvas2;

    public float penScale = 1;


    /*******
     * 按下开始擦除
	 * 拖动擦除一部分化妆（使用alpha通道则为底图）
     * 松开将之前擦除的部分重新打印到底图上（混合擦除并不会完全擦除遮罩，有残余）
     * 
     */
    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolBegin(drag, eventData);
        BaseTool.currentTool = this;

        // The first drag initializes the canvas. With no sourceTex, sourceTexPath must be present
        // in loadedTexture2D, since the lookup here has no empty check.
        if(!painterCanvas.isInited) {
            
            if(sourceTex) {
                painterCanvas.sourceTexture = sourceTex;
            } else {
                painterCanvas.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath];
            }

            // 橡皮没有混合功能，清除时会把底图清除，所以这里不能用alpha底图，需要用贴图，这时候是彩色的，但底图的彩色部分当作是白色的
            // 可以在 shader 里根据 alpha 处理
            if(painterCanvas.paintType == RenderTexturePainter.PaintType.Earaser) {
                // The blank replacement takes the loaded source's width and height; only the size
                // is carried over, not the pixels.
                int w = painterCanvas.sourceTexture.width;
                int h = painterCanvas.sourceTexture.height;
                Texture2D tempTex = new Texture2D(w, h, TextureFormat.ARGB32, false);
                // 设置wrapMode: TextureWrapMode.Clamp
                tempTex.wrapMode = TextureWrapMode.Clamp;
                painterCanvas.sourceTexture = tempTex;
            }

            painterCanvas.Init();
        } else {

            // Later drags swap the source only when one is available, and otherwise leave the
            // initialized canvas unchanged.
            if(sourceTex) {
                painterCanvas.sourceTexture = sourceTex;
            } else if(!string.IsNullOrEmpty(sourceTexPath)) {
                painterCanvas.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath];
            }
        }

        
        painterCanvas.penColor = Color.white;
        painterCanvas.canvasColor = Color.white;
        painterCanvas.isErase = true;
        painterCanvas.penTex = penTex;
        // Erasing uses 90% of penScale while the temporary canvas uses the full value; for
        // example, a penScale of 1 gives an erase brush of 0.9 and a temporary brush of 1.0.
        painterCanvas.brushScale = penScale*0.9f;
        painterCanvas.penMat.SetFloat("_Cutoff", 0.99f);

        // The second canvas repeats the same init and pen setup, using its own source texture and
        // path.
        if(painterCanvas2) {
            if(!painterCanvas2.isInited) {

                if(sourceTex2) {
                    painterCanvas2.sourceTexture = sourceTex2;
                } else {
                    painterCanvas2.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath2];
                }

                if(painterCanvas2.paintType == RenderTexturePainter.PaintType.Earaser) {
                    int w = painterCanvas2.sourceTexture.width;
                    int h = painterCanvas2.sourceTexture.height;
                    Texture2D tempTex = new Texture2D(w, h, TextureFormat.ARGB32, false);
                    // 设置wrapMode: TextureWrapMode.Clamp
                    tempTex.wrapMode = TextureWrapMode.Clamp;
                    painterCanvas2.sourceTexture = tempTex;
                }

                painterCanvas2.Init();
            } else {

                if(sourceTex2) {
                    painterCanvas2.sourceTexture = sourceTex2;
                } else if(!string.IsNullOrEmpty(sourceTexPath2)) {
                    painterCanvas2.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath2];
                }
            }

            
            painterCanvas2.penColor = Color.white;
            painterCanvas2.canvasColor = Color.white;
            painterCanvas2.isErase = true;
            painterCanvas2.penTex = penTex;
            painterCanvas2.brushScale = penScale*0.9f;
            painterCanvas2.penMat.SetFloat("_Cutoff", 0.99f);
        }
        // A fresh pair of temporary canvases is made on each drag begin; OnDragToolEnd destroys
        // them and clears the fields.
        CreateTempPainter();

        m_OnToolStart.Invoke();
    }

    protected virtual void CreateTempPainter() {
        GameObject tempPCGo = new GameObject("temp paint canvas");
        m_tempPainterCanvas = tempPCGo.AddComponent<RenderTexturePainter>();
        m_tempPainterCanvas.sortingLayerName = painterCanvas.sortingLayerName;
        m_tempPainterCanvas.sortingOrder = painterCanvas.sortingOrder;
        // Size, shaders and sorting here, and mask, mesh and transform below, are copied from the
        // real canvas so the temporary one covers the same area.
        m_tempPainterCanvas.useSourceTexSize = false;
        m_tempPainterCanvas.canvasWidth = painterCanvas.canvasWidth;
        m_tempPainterCanvas.canvasHeight = painterCanvas.canvasHeight;
        m_tempPainterCanvas.paintShader = painterCanvas.paintShader;
        m_tempPainterCanvas.scribbleShader = painterCanvas.scribbleShader;
        m_tempPainterCanvas.paintType = RenderTexturePainter.PaintType.Scribble;

        if(sourceTex) {
            m_tempPainterCanvas.sourceTexture = sourceTex;
        } else {
            m_tempPainterCanvas.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath];
        }

        m_tempPainterCanvas.penTex = penTex!=null ? penTex : painterCanvas.penTex;
        m_tempPainterCanvas.maskTexture = painterCanvas.maskTexture;
        m_tempPainterCanvas.brushScale = penScale;
        // Auto-init is off because Init is called explicitly below, after the source, pen and mask
        // are set.
        m_tempPainterCanvas.isAutoInit = false;
        m_tempPainterCanvas.isAutoDestroy = true;
        m_tempPainterCanvas.transform.parent = painterCanvas.transform.parent;
        // Sits 0.0001 toward negative local z from the real canvas.
        m_tempPainterCanvas.transform.localPosition = painterCanvas.transform.localPosition+new Vector3(0,0,-0.0001f);
        m_tempPainterCanvas.transform.localScale = painterCanvas.transform.localScale;
        m_tempPainterCanvas.transform.localRotation = painterCanvas.transform.localRotation;
        m_tempPainterCanvas.Init();
        // The cutoff is set after Init and matches the 0.99 used on the real canvases.
        m_tempPainterCanvas.penMat.SetFloat("_Cutoff", 0.99f);
        m_tempPainterCanvas.GetComponent<MeshFilter>().sharedMesh = painterCanvas.GetComponent<MeshFilter>().sharedMesh;

        if(painterCanvas2) {
            // Built the same way from painterCanvas2, sourceTex2 and sourceTexPath2.
            GameObject tempPCGo2 = new GameObject("temp paint canvas");
            m_tempPainterCanvas2 = tempPCGo2.AddComponent<RenderTexturePainter>();
            m_tempPainterCanvas2.sortingLayerName = painterCanvas2.sortingLayerName;
            m_tempPainterCanvas2.sortingOrder = painterCanvas2.sortingOrder;
            m_tempPainterCanvas2.useSourceTexSize = false;
            m_tempPainterCanvas2.canvasWidth = painterCanvas2.canvasWidth;
            m_tempPainterCanvas2.canvasHeight = painterCanvas2.canvasHeight;
            m_tempPainterCanvas2.paintShader = painterCanvas2.paintShader;
            m_tempPainterCanvas2.scribbleShader = painterCanvas2.scribbleShader;
            m_tempPainterCanvas2.paintType = RenderTexturePainter.PaintType.Scribble;

            if(sourceTex2) {
                m_tempPainterCanvas2.sourceTexture = sourceTex2;
            } else {
                m_tempPainterCanvas2.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath2];
            }

            m_tempPainterCanvas2.penTex = penTex!=null ? penTex : painterCanvas2.penTex;
            m_tempPainterCanvas2.maskTexture = painterCanvas2.maskTexture;
            m_tempPainterCanvas2.brushScale = penScale;
            m_tempPainterCanvas2.isAutoInit = false;
            m_tempPainterCanvas2.isAutoDestroy = true;
            m_tempPainterCanvas2.transform.parent = painterCanvas2.transform.parent;
            m_tempPainterCanvas2.transform.localPosition = painterCanvas2.transform.localPosition+new Vector3(0,0,-0.0001f);
            m_tempPainterCanvas2.transform.localScale = painterCanvas2.transform.localScale;
            m_tempPainterCanvas2.transform.localRotation = painterCanvas2.transform.localRotation;
            m_tempPainterCanvas2.Init();
            m_tempPainterCanvas2.penMat.SetFloat("_Cutoff", 0.99f);
            m_tempPainterCanvas2.GetComponent<MeshFilter>().sharedMesh = painterCanvas2.GetComponent<MeshFilter>().sharedMesh;
        }
    }
    
	protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragTool(drag, eventData);
        // Both canvases of a pair receive the same screen point, so the temporary canvas records
        // the same strokes that are erased from the real one.
        Transform triggerPos = m_drag.triggerPos != null ? m_drag.triggerPos : m_drag.dragTarget;
        Vector3 pos = Camera.main.WorldToScreenPoint(triggerPos.position);
        painterCanvas.Drawing(pos, null);
        m_tempPainterCanvas.Drawing(pos, null);

        // Guarded on the temporary canvas, which exists only when painterCanvas2 was set at drag
        // begin.
        if(m_tempPainterCanvas2) {
            painterCanvas2.Drawing(pos, null);
            m_tempPainterCanvas2.Drawing(pos, null);
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragToolEnd(drag, eventData);
        // Erasing is switched off first so that the following ClickDraw runs on a canvas that is
        // no longer in erase mode.
        painterCanvas.isErase = false;

        // One and Zero as blend factors write the temporary canvas's colour without mixing it with
        // what lies beneath, ready for the stamp that follows.
        m_tempPainterCanvas.canvasMat.SetFloat("_BlendSrc", (float)UnityEngine.Rendering.BlendMode.One);
        m_tempPainterCanvas.canvasMat.SetFloat("_BlendDst", (float)UnityEngine.Rendering.BlendMode.Zero);

        // 结束绘画的同时将底图写入
		painterCanvas.ClickDraw(Camera.main.WorldToScreenPoint(m_tempPainterCanvas.transform.position),
                Camera.main, m_tempPainterCanvas.renderTexture, 1, m_tempPainterCanvas.canvasMat);
        painterCanvas.EndDraw();

        m_tempPainterCanvas.EndDraw();
        // The temporary canvas is destroyed only after ClickDraw has used its render texture, and
        // the field is cleared for the next drag begin.
        DestroyImmediate(m_tempPainterCanvas.gameObject);
        m_tempPainterCanvas = null;

        // The second pair is stamped, ended and destroyed in the same order.
        if(m_tempPainterCanvas2) {
            painterCanvas2.isErase = false;
            m_tempPainterCanvas2.canvasMat.SetFloat("_BlendSrc", (float)UnityEngine.Rendering.BlendMode.One);
            m_tempPainterCanvas2.canvasMat.SetFloat("_BlendDst", (float)UnityEngine.Rendering.BlendMode.Zero);

            // 结束绘画的同时将底图写入
            painterCanvas2.ClickDraw(Camera.main.WorldToScreenPoint(m_tempPainterCanvas2.transform.position),
                    Camera.main, m_tempPainterCanvas2.renderTexture, 1, m_tempPainterCanvas2.canvasMat);
            painterCanvas2.EndDraw();

            m_tempPainterCanvas2.EndDraw();
            DestroyImmediate(m_tempPainterCanvas2.gameObject);
            m_tempPainterCanvas2 = null;
        }
        // m_OnToolEnd is raised only after both canvases have been written back.
        m_OnToolEnd.Invoke();
    }
}
