/*
 * Keeps at most one input-blocking layer, built from a Resources prefab under the object tagged
 * Canvas.
 */
using UnityEngine;

/// <summary>
/// 在 Canvas 最上层放一个屏蔽输入的层（Resources 中的预制体）
/// </summary>
public static class BlockLayer
{
	private static GameObject m_layer;

	public static void Show(string prefab)
	{
		Transform parent = GameObject.FindGameObjectWithTag("Canvas").transform;
		// A later Show with another prefab name reuses the existing layer and only moves it to the
		// top.
		if (m_layer == null)
		{
			m_layer = Object.Instantiate<GameObject>(Resources.Load<GameObject>(prefab));
			m_layer.transform.SetParent(parent);
			m_layer.transform.localScale = Vector3.one;
			m_layer.transform.localPosition = Vector3.zero;
		}
		m_layer.transform.SetAsLastSibling();
	}

	public static void Remove(float delay = 0)
	{
		if (m_layer != null)
		{
			Object.Destroy(m_layer, delay);
			// The reference is cleared at once, so a Show during the delay builds a new layer
			// while the old one still waits to be destroyed.
			m_layer = null;
		}
	}
}
