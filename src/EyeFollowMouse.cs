using UnityEngine;

/// <summary>
/// Moves an object, such as an eye, toward the mouse while the left button is held. Its offset is
/// clamped to a box of radiusX by radiusY around its starting local position, and it eases back to
/// the start once the button is released.
/// </summary>
public class EyeFollowMouse : MonoBehaviour {

    public float radiusX = 1;
    public float radiusY = 1;

    public float followDamp = 2;

    public float backDamp = 10;

    private Vector3 m_OriginPos;

    private float m_MinX;

    private float m_MinY;

    private float m_MaxX;

    private float m_MaxY;
	// Use this for initialization
	void Start () {
        m_OriginPos = transform.localPosition;

        // The bounds are fixed at Start. Changing radiusX or radiusY afterwards has no effect.
        m_MaxX = m_OriginPos.x + radiusX;
        m_MaxY = m_OriginPos.y + radiusY;
        m_MinX = m_OriginPos.x - radiusX;
        m_MinY = m_OriginPos.y - radiusY;


	}
	
	// Update is called once per frame
	void Update () {
        if(Input.GetMouseButton(0))
        {
            // Only the direction to the mouse is used, normalized to length 1. The target is
            // therefore always one unit away before clamping.
            Vector3 dir = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
            dir = dir.normalized;
            Vector3 targetPos = transform.localPosition + dir;
            targetPos.x = Mathf.Clamp(targetPos.x, m_MinX, m_MaxX);
            targetPos.y = Mathf.Clamp(targetPos.y, m_MinY, m_MaxY);
            targetPos.z = transform.localPosition.z;
            // Easing fraction is damp × deltaTime. At followDamp 2 and 60 fps, about 3.3% of the
            // remaining distance is covered each frame.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, followDamp * Time.deltaTime);

        } else
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, m_OriginPos, backDamp * Time.deltaTime);
        }
	}
}
