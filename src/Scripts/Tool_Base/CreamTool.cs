/*
 * Fades a scribble canvas after each stroke. Tool start resets the canvas to full alpha, and tool
 * end starts a coroutine that lowers canvasAlpha until a later start on an initialized canvas
 * stops it.
 */
using System.Collections;

using UnityEngine;


public class CreamTool : ScribbleTool {
    private bool m_isCream;
    private IEnumerator m_fadeOut;
	
	protected override void Start() {
        base.Start();
        m_OnToolEnd.AddListener(OnToolEnd);
        m_OnToolStart.AddListener(OnToolStart);
    }

    private void OnToolEnd() {
        m_isCream = false;
        if (m_fadeOut != null)
            StopCoroutine(m_fadeOut);
        // The running coroutine is kept in the field so a later start or end can stop it before
        // another one begins.
        StartCoroutine(m_fadeOut = FadeOut());
    }

    private void OnToolStart() {
        if (painterCanvas.isInited) {
            m_isCream = true;
            if (m_fadeOut != null)
                StopCoroutine(m_fadeOut);
            painterCanvas.ResetCanvas();
            painterCanvas.canvasAlpha = 1;
        }
    }

    private IEnumerator FadeOut() {
        if(painterCanvas.isInited) {
            for(int i = 0; i < 100; i++) {
                // Steps alpha down by 0.01 per frame: from 1 it goes 0.99, 0.98 and so on to 0.01
                // at i = 99. A lower starting alpha skips steps without waiting until 1 - i*0.01
                // drops below it.
                if(painterCanvas.canvasAlpha > 1.0f-i*0.01f) {
                    if(m_isCream)
                        break;
                    painterCanvas.canvasAlpha = 1.0f-i*0.01f;
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    public override void ResetStatus() {
        DisableCurrentScribbleTool();
    }
}
