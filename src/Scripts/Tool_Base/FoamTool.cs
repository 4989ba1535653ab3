/*
 * Lets the player paint foam over a fixed grid of check points. Each drag step spawns a foam
 * object at every unfilled point near the trigger, records it under a coordinate key, and raises
 * onAddComplete once the filled share reaches addFoamCompleteRate. RemoveFoam, which FoamCleanTool
 * calls, shrinks and destroys foam and frees its keys, so foamCount rises and falls with the
 * dictionary. Start must run before AddFoam, RemoveFoam or foamCount are used, since it creates
 * the dictionary and reads the point list from checkData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using DG.Tweening;

public class FoamTool : BaseTool {
    [Space]
    [Header("Foam Tool Setting")]
    public ScribbleCheckData checkData;
    public Transform foamPrefab;
    public Transform foamAddContainer;
    [Header("Sound Effect")]
    public AudioClip addFoamSound;
    public AudioClip removeFoamSound;
    public string addFoamSoundPath;
    public string removeFoamSoundPath;

    [Header("Random Offset/Scale")]
    public float randomOffset = 0.25f;
    public float randomScale = 0.5f;
    
    private List<Vector2> foamZonePoints;
    private Dictionary<string, Transform> foamsDictionary;

    public UnityEvent onAddComplete;
    private bool m_isComplete = false;
    /// <summary>
    /// Progress scaled to the completion threshold: with 100 points and a rate of 0.95, 95 foams
    /// give percent 0.95 and completePecent 1.0.
    /// </summary>
    public float completePecent;

    public float addFoamCompleteRate = 0.95f;

    public int foamCount {
        get {
            return foamsDictionary.Count;
        }
    }

    protected override void Start() {
        base.Start();
        foamZonePoints = checkData.checkPoints;
        foamsDictionary = new Dictionary<string, Transform>();
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData) {
        base.OnDragTool(drag, eventData);
        AddFoam(drag.triggerPos.position);
    }

    public static void DisableCurrentFoamTool() {
        // Does nothing unless the current tool is a FoamTool; otherwise it resets that tool's
        // animation, clears currentTool and restores its default sprite when a used sprite is
        // configured.
        if(BaseTool.currentTool != null && (BaseTool.currentTool as FoamTool) != null) {
            BaseTool.currentTool.ResetAnim();
            FoamTool foamTool = BaseTool.currentTool as FoamTool;
            BaseTool.currentTool = null;

            if(foamTool.tool_used_sprite != null) {
                foamTool.tool_default_Image.sprite = foamTool.m_tool_default_sprite;
            }
        }
    }

    public override void ResetStatus() {
        ResetAnim();
        if(!string.IsNullOrEmpty(dragingToolSoundPath)) {
            AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
        }
        if(dragingToolSound && !string.IsNullOrEmpty(m_dragingToolSoundId)) {
            AudioManager.Instance.StopMusicByPath(m_dragingToolSoundId);
        }
        if(tool_default_Image) {
            tool_default_Image.sprite = m_tool_default_sprite;
        }

        if(!keepStatus) {
            // RemoveFoamAnim destroys each child only after its 0.25 s shrink tween, so childCount
            // stays fixed while this loop runs.
            for(int i = 0; i < foamAddContainer.childCount; i++) {
                RemoveFoamAnim(foamAddContainer.GetChild(i));
            }
            if(BaseTool.currentTool != null && (BaseTool.currentTool as FoamTool) != null) {
                BaseTool.currentTool = null;
            }
            // The dictionary is emptied at once, so foamCount reads zero before the foam objects
            // have finished shrinking.
            ClearFoamData();
            m_isComplete = false;
        }
    }

    public override void InitStatus() {
        
    }

    public void AddFoam(Vector3 worldPos) {
        Vector2 localGridPosition = foamAddContainer.InverseTransformPoint(worldPos);
        for(int i = 0; i < foamZonePoints.Count; i++) {
            Vector2 p = foamZonePoints[i];
            // Points are keyed by their coordinates as text, so each grid point holds at most one
            // foam.
            string pointKey = p.x + "-" + p.y;
            // A point is filled when the trigger is within gridSize.x * 0.01 local units of it; a
            // gridSize.x of 50 gives a radius of 0.5.
            if(!foamsDictionary.ContainsKey(pointKey) && Vector2.Distance(localGridPosition,p) < checkData.gridSize.x*0.01f) {
                Transform foam = Instantiate(foamPrefab);
                foam.parent = foamAddContainer;
                foam.localScale = Vector3.zero;
                foam.localPosition = new Vector3(p.x+Random.Range(-randomOffset, randomOffset), 
                                                p.y+Random.Range(-randomOffset, randomOffset),
                                                -foamAddContainer.childCount*0.01f);
                foam.DOScale(foamPrefab.localScale.x+Random.Range(-randomScale, randomScale), 0.3f);
                foamsDictionary[pointKey] = foam;
                if(addFoamSound) {
                    AudioManager.Instance.PlaySoundEffect(addFoamSound);
                } else if(!string.IsNullOrEmpty(addFoamSoundPath)) {
                    AudioManager.Instance.PlaySoundEffect(addFoamSoundPath);
                }

                float percent = (float) foamsDictionary.Count / checkData.checkPoints.Count;

                completePecent = percent/addFoamCompleteRate;
                if(!m_isComplete && percent >= addFoamCompleteRate) {
                    m_isComplete = true;
                    onAddComplete.Invoke();
                    // Adding stops at the point that crosses the threshold; any further nearby
                    // points are filled on later drag steps.
                    return;
                }
            }
        }
    }

    public void RemoveFoam(Vector3 worldPos, float radius) {
        Vector2 localGridPosition = foamAddContainer.InverseTransformPoint(worldPos);

        for(int i = 0; i < foamZonePoints.Count; i++) {
            Vector2 p = foamZonePoints[i];
            string pointKey = p.x + "-" + p.y;
            if(foamsDictionary.ContainsKey(pointKey) && Vector2.Distance(localGridPosition, p) < radius) {
                RemoveFoamAnim(foamsDictionary[pointKey]);
                foamsDictionary.Remove(pointKey);
            }
        }
    }

    private void RemoveFoamAnim(Transform foam) {
        if(removeFoamSound) {
            AudioManager.Instance.PlaySoundEffect(removeFoamSound);
        } else if(!string.IsNullOrEmpty(removeFoamSoundPath)) {
            AudioManager.Instance.PlaySoundEffect(removeFoamSoundPath);
        }

        foam.DOScale(0, 0.25f).OnComplete(() => {
            Destroy(foam.gameObject);
        });
    }

    public void ClearFoamData() {
        foamsDictionary.Clear();
    }

    private void OnDisable() {
        OnDragToolEnd(m_drag, null);
    }
}
