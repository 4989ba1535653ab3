/*
 * Asset holding a scribble area's check points and their sampling grid.
 */
using System.Collections.Generic;
using UnityEngine;

// 涂抹区域的检查点：checkPoints 是容器本地坐标，gridSize 是取点的网格大小（像素，100 像素一个单位）
public class ScribbleCheckData : ScriptableObject {
    public List<Vector2> checkPoints = new List<Vector2>();
    public Vector2 gridSize;
}
