/*
 * Pulses this object's scale when a mouse press or single touch hits its 2D collider and is not
 * over UI, with a button sound. The object grows by changeScale and returns over during seconds.
 */
using UnityEngine;
using DG.Tweening;

public class MoreGameAnim : MonoBehaviour {
    float _baseScale;
    public float changeScale = 0.07f;
    public float during = 0.4f;

    // Update is called once per frame
    void Update() {
        if (Input.touchCount < 2 && Input.GetMouseButtonDown(0) && !InputUtil.CheckMouseOnUI() && IsInputHitMoregame()) {
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
            // Captured from the x scale on the first press, so later pulses return to the original
            // size even if a pulse was interrupted.
            if (_baseScale == 0) {
                _baseScale = transform.localScale.x;
            }
            // Stops any pulse still running, so rapid taps restart the pulse instead of stacking
            // scale changes.
            transform.DOKill();
            var seq = DOTween.Sequence();
            seq.Append(transform.DOScale(_baseScale * (1 + changeScale), during / 2));
            seq.Append(transform.DOScale(new Vector3(_baseScale, _baseScale, 1), during / 2));
            seq.Play();

        }
    }

    bool IsInputHitMoregame() {
        // With a zero direction and zero distance, the cast tests only the colliders under the
        // pointer's world position.
        RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 0, LayerMask.NameToLayer("Everything"));
        foreach (var hit in hits) {
            if (hit && hit.collider.gameObject == gameObject) {
                return true;
            }
        }
        return false;
    }
}
