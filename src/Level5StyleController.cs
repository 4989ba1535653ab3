/*
 * A popup where the player picks a cut style and then cuts it with scissors. Show creates it from
 * the "Style" prefab under the Canvas-tagged object. SetStyle activates one cut and wires its
 * eight point colliders into the scissors' CollisionTriggerTool. Each hovered point is hidden, and
 * CheckCut sends a cloth piece flying once both points of its pair are gone. When all four pieces
 * have flown, CheckComplete updates Level5PageManager, switches tools and hides the popup, which
 * destroys it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Level5StyleController : MonoBehaviour
{
    [Space]
    public RectTransform container;

    [Space]
    public RectTransform scissors;
    public RectTransform[] cut;
    public GameObject style;
    public Image bg;

    public Animator scissorCut;

    private int m_StyleIndex;
    /// <summary>
    /// Filled by SetStyle with point1..point8 of the chosen cut. The pairs (0,1), (2,3), (4,5) and
    /// (6,7) each guard one cloth piece in CheckCut.
    /// </summary>
    private Transform[] m_Point = new Transform[8];
    /// <summary>
    /// One flag per cloth piece, set when that piece starts flying away. CheckComplete returns
    /// early until all four are true.
    /// </summary>
    private bool[] m_ClothFly = new bool[4];
    private int m_Count;
    public RectTransform handTip;

    public void Init()
    {
		AudioManager.Instance.PlaySoundEffect("lv1/GlassCrackCrunch1");
    }

    public void ShowStyleUI()
    {
		// Looks up the background sprite by path in the page manager's shared loaded-sprite table.
		bg.sprite = BasePageManager.loadedSprite["bg/popbg2.png"];
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
        // Grows the container to unit scale over 0.7 s, starting after a 0.5 s delay.
        container.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f);
    }

    public void HideStyleUI()
    {
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
        // Shrinks the container to zero and then destroys the whole popup, so a new one has to
        // come from Show.
        container.DOScale(Vector3.zero, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// index is 1-based: style 1 uses cut[0]. The index is also stored on Level5PageManager for
    /// later use.
    /// </summary>
    public void SetStyle(int index)
    {
        AudioManager.Instance.PlaySoundEffect("UI/button_common2");
        m_StyleIndex = index;
        style.SetActive(false);

        cut[index - 1].gameObject.SetActive(true);
        scissors.gameObject.SetActive(true);
        // i runs from 1 to 8, so child "point1" goes into colliders slot 0 and "point8" into slot
        // 7. The chosen cut needs all eight children, and the tool's array needs at least eight
        // slots.
        for (int i = 1; i < 9; i++)
        {
            m_Point[i - 1] = cut[index - 1].Find("point" + i);
            scissors.GetComponent<CollisionTriggerTool>().colliders[i - 1] = m_Point[i - 1].GetComponent<Collider2D>();
        }

        Level5PageManager.Instance.styleIndex = m_StyleIndex;
    }

    public void OnStartCut()
    {
        scissorCut.enabled = true;
    }

    public void OnEndCut()
    {
        scissorCut.enabled = false;
    }

    public void OnHoverCut(CollisionTriggerTool tool)
    {
        AudioManager.Instance.PlaySoundEffect("Tool/scissors");
        // Deactivating the touched point is how CheckCut knows it was cut.
        tool.currentCollider.gameObject.SetActive(false);
        CheckCut();
    }

    /// <summary>
    /// Only the first matching branch runs: a pair whose two points are both inactive and whose
    /// cloth has not flown yet. Example: once point1 and point2 are hidden, line1 disappears and
    /// cloth1 moves toward (6,-6).
    /// </summary>
    public void CheckCut()
    {
        if (!m_ClothFly[0] && !m_Point[0].gameObject.activeSelf && !m_Point[1].gameObject.activeSelf)
        {
            m_ClothFly[0] = true;
            cut[m_StyleIndex - 1].Find("line1").gameObject.SetActive(false);
            Transform cloth = cut[m_StyleIndex - 1].Find("cloth1");
            // Saves the start position so the cloth can be hidden and put back in place after its
            // 1 s move.
            Vector3 vecPos = cloth.position;
            cloth.DOMove(new Vector3(6, -6, 0), 1).OnComplete(() =>
            {
                cloth.gameObject.SetActive(false);
                cloth.position = vecPos;
            });

        }

        else if (!m_ClothFly[1] && !m_Point[2].gameObject.activeSelf && !m_Point[3].gameObject.activeSelf)
        {
            m_ClothFly[1] = true;
            cut[m_StyleIndex - 1].Find("line2").gameObject.SetActive(false);
            Transform cloth = cut[m_StyleIndex - 1].Find("cloth2");
            Vector3 vecPos = cloth.position;
            // Each piece leaves toward its own corner: cloth1 to (6,-6), cloth2 to (6,6), cloth3
            // to (-6,6) and cloth4 to (-6,-6), in world units.
            cloth.DOMove(new Vector3(6, 6, 0), 1).OnComplete(() =>
            {
                cloth.gameObject.SetActive(false);
                cloth.position = vecPos;
            });
        }

        else if (!m_ClothFly[2] && !m_Point[4].gameObject.activeSelf && !m_Point[5].gameObject.activeSelf)
        {
            m_ClothFly[2] = true;
            cut[m_StyleIndex - 1].Find("line3").gameObject.SetActive(false);
            Transform cloth = cut[m_StyleIndex - 1].Find("cloth3");
            Vector3 vecPos = cloth.position;
            cloth.DOMove(new Vector3(-6, 6, 0), 1).OnComplete(() =>
            {
                cloth.gameObject.SetActive(false);
                cloth.position = vecPos;
            });
        }

        else if (!m_ClothFly[3] && !m_Point[6].gameObject.activeSelf && !m_Point[7].gameObject.activeSelf)
        {
            m_ClothFly[3] = true;
            cut[m_StyleIndex - 1].Find("line4").gameObject.SetActive(false);
            Transform cloth = cut[m_StyleIndex - 1].Find("cloth4");
            Vector3 vecPos = cloth.position;
            cloth.DOMove(new Vector3(-6, -6, 0), 1).OnComplete(() =>
            {
                cloth.gameObject.SetActive(false);
                cloth.position = vecPos;
            });
        }

        // Called after every cut, whether or not a piece flew.
        CheckComplete();
    }

    public void CheckComplete()
    {
        for (int i = 0; i < 4; i++)
        {
            if (!m_ClothFly[i])
                return;
        }

        // The STEP_2 guard makes the particle, the check mark and CheckLevelComplete run only
        // while the step is not yet marked done.
        if (!Level5PageManager.Instance.STEP_2)
        {
		    Level5PageManager.Instance.quanpingParticle.Play();
		    Level5PageManager.Instance.STEP_2 = true;
		    Level5PageManager.Instance.CheckLevelComplete(true);
		    Level5PageManager.Instance.uiController.yes[1].gameObject.SetActive(true);
            AudioManager.Instance.PlaySoundEffect("UI/magic");
        }


        // Runs even when STEP_2 was already set. It disables Tools[1], enables Tools[2] and hides
        // that tool's Image child.
        Level5PageManager.Instance.uiController.Tools[1].enabled = false;
        Level5PageManager.Instance.uiController.Tools[2].enabled = true;
        Level5PageManager.Instance.uiController.Tools[2].transform.Find("Image").gameObject.SetActive(false);
        HideStyleUI();
    }

    public static Level5StyleController Show()
    {
        GameObject instance = Instantiate(Resources.Load<GameObject>("Style"));
        Level5StyleController controller = instance.GetComponent<Level5StyleController>();
        GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");

        // Parents the popup under the Canvas and resets its local scale and position, so it sits
        // at the canvas origin at unit scale.
        controller.transform.SetParent(canvas.transform);
        controller.transform.localScale = Vector3.one;
        controller.transform.localPosition = Vector3.zero;

        return controller;
    }
}
