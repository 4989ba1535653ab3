/*
 * Takes a cropped screenshot of the canvas without its HUD objects, shows it in a popup and lets
 * the player save it to the device. Start hides the named Canvas children and waits for the frame
 * to finish rendering. It then reads a fixed-aspect rect of the screen through Capture, restores
 * the children, reveals the popup and encodes the image to PNG. The PNG bytes live in a static
 * field that OnClickDownload reads and OnDestroy clears. Save results arrive through PluginManager
 * events, which are subscribed only on iPhone and Android.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScreenShotPopUP : MonoBehaviour
{
    public Image mask;
    public Transform container;
    public RawImage pic;
    static byte[] m_bytes;
    Rect m_rect;

    IEnumerator Start()
    {
        container.localScale = Vector3.one * 0.75f;
        // The popup stays at zero scale through the capture so it does not show up in its own
        // screenshot; the inner container starts at 0.75.
        transform.localScale = Vector3.zero;

        //移除截图组件
        var left_Anchor = GameObject.Find("/Canvas/Left_Anchor");
        var left_Top_Anchor = GameObject.Find("/Canvas/Left_Top_Anchor");
        var right_Top_Anchor = GameObject.Find("/Canvas/Right_Top_Anchor");
        var plate = GameObject.Find("/Canvas/plate");
        var Measure = GameObject.Find("/Canvas/Measure");

        if (left_Anchor)
            left_Anchor.SetActive(false);

        if (left_Top_Anchor)
            left_Top_Anchor.SetActive(false);

        if (right_Top_Anchor)
            right_Top_Anchor.SetActive(false);

        if (plate)
            plate.SetActive(false);

        if (Measure)
            Measure.SetActive(false);

        // ReadPixels reads the finished frame, so waiting for end of frame ensures the hidden
        // objects are really absent from what gets read.
        yield return new WaitForEndOfFrame();

        //查看屏幕比例
        var screenRatio = (float)Screen.width / Screen.height;
        var captureRatio = 0.6792453f;
        // Wider screens keep full height and trim width; narrower ones keep full width and trim
        // height, giving a width/height of captureRatio. For example, 1080x1440 (0.75) gives
        // distance 1440*(0.75-0.679)≈102 and a 978x1440 rect. 720x1440 (0.5) gives distance ≈380
        // and a 720x1060 rect. The trimmed strip is the one between 0 and the x or y offset.
        if (screenRatio >= captureRatio)
        {
            var distance = Screen.height * (screenRatio - captureRatio);
            m_rect = new Rect(distance, 0, Screen.width - distance, Screen.height);
        }
        else
        {
            var distance = Screen.height * (captureRatio - screenRatio) / captureRatio;
            m_rect = new Rect(0, distance, Screen.width, Screen.height - distance);
        }

        var texture = Capture();

        yield return new WaitForEndOfFrame();

        if (left_Anchor)
            left_Anchor.SetActive(true);

        if (left_Top_Anchor)
            left_Top_Anchor.SetActive(true);

        if (right_Top_Anchor)
            right_Top_Anchor.SetActive(true);

        if (plate)
            plate.SetActive(true);

        if (Measure)
            Measure.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        transform.localScale = Vector3.one;
        pic.texture = texture;
        yield return new WaitForSeconds(0.1f);
        // m_bytes stays null until here, about 0.6 s after the capture, so OnClickDownload does
        // nothing before then.
        m_bytes = texture.EncodeToPNG();

    }

    public void OnClickClose()
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
        enabled = false;
        container.DOScale(0, 0.5f).SetEase(Ease.InBack);
        mask.DOFade(0, 0.25f).SetDelay(0.4f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    public void OnClickDownload()
    {
        if (m_bytes == null)
            return;
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        // The permission callback is stored on the shared PluginManager and replaced on each
        // click. On a grant the PNG bytes are saved; on a denial, only Android shows the failure
        // alert from here.
        PluginManager.Instance.OnPermissionAction = (bool value, string code) => {
            if (value)
            {
                PluginManager.Instance.sharePlugin.SaveImage("Girl Friends To Breakup", m_bytes, m_bytes.Length);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                OnImageSaveFailed();
            }
        };
        PluginManager.Instance.RequestPermission();
    }

    void OnEnable()
    {
        // Handlers are added and removed in matching OnEnable/OnDisable on the same platforms, so
        // the popup stops receiving save results once it is disabled or destroyed.
        if (Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.Android)
        {
            PluginManager.Instance.OnImageSaveFailed += OnImageSaveFailed;
            PluginManager.Instance.OnImageSaveSuccessed += OnImageSaveSuccessed;
        }
    }

    void OnDisable()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer
            || Application.platform == RuntimePlatform.Android)
        {
            PluginManager.Instance.OnImageSaveFailed -= OnImageSaveFailed;
            PluginManager.Instance.OnImageSaveSuccessed -= OnImageSaveSuccessed;
        }
    }

    void OnImageSaveFailed()
    {
        PluginManager.Instance.internalSDk.popAlertDialog("Fail to save. This app does not have the access to your photos or videos.");
    }

    void OnImageSaveSuccessed()
    {
        PluginManager.Instance.internalSDk.popAlertDialog("Saved succesfully.");
    }

    void OnDestroy()
    {
        // The texture was created at runtime by Capture, so it is destroyed here. Clearing the
        // static bytes means the next popup starts with m_bytes null.
        Destroy(pic.texture);
        m_bytes = null;
    }

    /// <summary>
    /// 截屏
    /// </summary>
    public Texture2D Capture()
    {
        // The size is m_rect truncated to whole pixels. ReadPixels copies the m_rect area of the
        // current render target into the texture's origin, which is why Capture is only called
        // after end of frame.
        Texture2D screenShot = new Texture2D((int)m_rect.width, (int)m_rect.height, TextureFormat.RGB24, false); // create a new Texture2D object to store the capture information
        screenShot.ReadPixels(m_rect, 0, 0); // copy the information
        screenShot.Apply(); // apply the information

        return screenShot;
    }
}
