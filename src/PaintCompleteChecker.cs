/*
 * Progress is the share of sample points already removed. Drawing should get the same screen
 * positions the painter draws with. It rebuilds the points whenever the painter's canvas texture
 * changes. Then it tests only the points in the box around the segment since the previous call.
 * EndDraw starts a new segment chain.
 */
using UnityEngine;
using System.Collections.Generic;

// 放在画布旁：按网格在画布上取检查点（只取 sourceTexture 不透明的地方），
// 笔画经过时读画布像素，画上（擦除时为擦掉）一半以上的检查点记为完成
[RequireComponent(typeof(RenderTexturePainter))]
public class PaintCompleteChecker : MonoBehaviour {

	public int gridSize = 16;

	RenderTexturePainter m_painter;
	Texture2D m_canvas;
	List<Vector2> m_points;
	int m_total;
	bool m_isDrawing;
	Vector2 m_lastPos;

	public float Progress{
		get{
			if(m_points == null) return 0;
			// A source with no opaque pixels counts as done; otherwise 100 points with 25 left
			// gives 1 − 25/100 = 0.75.
			return m_total == 0 ? 1 : 1 - m_points.Count / (float)m_total;
		}
	}

	public void Drawing(Vector3 screenPos){
		if(!m_painter) m_painter = GetComponent<RenderTexturePainter>();
		if(!m_painter.isInited) return;
		if(m_canvas != m_painter.canvasTexture) CreatePoints();
		
		Vector2 pos = m_painter.ScreenToCanvas(screenPos, null);
		Vector2 from = m_isDrawing ? m_lastPos : pos;
		// 只检查这一段笔画经过的范围
		float r = m_painter.penTex.width * m_painter.brushScale * 0.5f + gridSize;
		Rect area = new Rect(Mathf.Min(from.x, pos.x) - r, Mathf.Min(from.y, pos.y) - r, Mathf.Abs(from.x - pos.x) + r * 2, Mathf.Abs(from.y - pos.y) + r * 2);
		for(int i = m_points.Count - 1; i >= 0; i--){
			int x = (int)m_points[i].x, y = (int)m_points[i].y;
			if(area.Contains(m_points[i])){
				float a = m_canvas.GetPixel(x, y).a;
				float half = m_painter.SourceColor(x, y).a * 0.5f;
				// The threshold is half the source alpha: where the source alpha is 1, a point
				// counts once the canvas alpha reaches 0.5 when painting, or drops to 0.5 or below
				// when erasing.
				if(m_painter.isErase ? a <= half : a >= half){
					m_points.RemoveAt(i);
				}
			}
		}
		m_lastPos = pos;
		m_isDrawing = true;
	}

	public void EndDraw(){
		m_isDrawing = false;
	}

	void CreatePoints(){
		m_canvas = m_painter.canvasTexture;
		m_points = new List<Vector2>();
		// The step is kept between 1 and the shorter canvas side, and points start half a step in;
		// gridSize 16 samples x = 8, 24, 40 and so on.
		int step = Mathf.Clamp(gridSize, 1, (int)Mathf.Min(m_canvas.width, m_canvas.height));
		for(int y = step / 2; y < m_canvas.height; y += step){
			for(int x = step / 2; x < m_canvas.width; x += step){
				if(m_painter.SourceColor(x, y).a > 0){
					m_points.Add(new Vector2(x, y));
				}
			}
		}
		m_total = m_points.Count;
	}
}
