/*
 * Lets the player drag a tool that spawns foam over a set of check points, and holds that foam for
 * SpriteFoamCleanTool to wipe off later. Init takes the point list from a ScribbleCheckData and
 * must run before any drag, because AddFoam and RemoveFoam use the list and the dictionary it
 * creates. Each foam is keyed by its point's coordinates, so a point holds at most one foam, and
 * the number of keys drives both completion and the onProgress values. Once enough points are
 * covered, the tool stops, goes back, and raises onComplete when the return tween ends.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class SpriteFoamTool : MonoBehaviour {

	public Sprite used;

	public Transform foamPrefab;
	public Transform foamAddContainer;

	public float randomOffset = 0.25f;
	public float randomScale = 0.5f;
	public ScribbleCheckData checkData;
	[Range(0,1)]
	public float addFoamCompleteRate = 0.9f;
	public System.Action onComplete;
	public System.Action<float> onProgress;
	
	public GameObject tip;
	public GameObject draggingTip;
	
	
	[Header("Sound Effect")]
	public string addFoamSoundPath;
	public string removeFoamSoundPath;
	public string startDragSoundPath;
	public string dragingToolSoundPath;
	public string startDragSoundTipPath;
	
	
	List<Vector2> foamZonePoints;
	Dictionary<string,Transform> foamsDictionary;
	private bool m_isOver;
	private ScribbleCheckData m_checkData;
	private SpriteDrag m_Drager;
	private Sprite m_default;
	private SpriteRenderer m_render;
	void Start () {
		m_Drager = GetComponent<SpriteDrag>();
		m_Drager.OnBeginDragAction += OnBeginDragAction;
		m_Drager.OnDragAction += OnDragAction;
		m_Drager.OnEndDragAction += OnEndDragAction;
		m_Drager.OnTweenBackAction += OnTweenBackAction;
		if(m_Drager.dragTarget){
			m_render = m_Drager.dragTarget.GetComponent<SpriteRenderer>();
		}else{
			m_render = transform.GetComponent<SpriteRenderer>();
		}
		
		m_default = m_render.sprite;
		

		// Without checkData set in the inspector, Init has to be called from elsewhere before the
		// first drag.
		if(checkData){
			Init(checkData);
		}
	}

	private void OnTweenBackAction (SpriteDrag obj)
	{
		if(m_isOver && onComplete != null){
			onComplete();
		}
		m_render.sprite = m_default;
	}
	

	public void Init(ScribbleCheckData data){
		m_checkData = data;
		foamZonePoints = m_checkData.checkPoints;
		foamsDictionary = new Dictionary<string, Transform>();
		m_isOver = false;
		m_Drager.canDrag = true;
	}
	private void OnBeginDragAction (SpriteDrag obj)
	{
		// 开始拖拽工具
		if(!string.IsNullOrEmpty(startDragSoundPath)){
			AudioManager.Instance.PlaySoundEffect(startDragSoundPath);
		}
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.PlayMusic(dragingToolSoundPath,1,true);
		}
		if(!string.IsNullOrEmpty(startDragSoundTipPath)){
			AudioManager.Instance.PlayMusic(startDragSoundTipPath,1f,false,false);
		}
		
		if(used){
			m_render.sprite = used;
		}
		
		if(tip){
			tip.SetActive(false);
		}
		if(draggingTip){
			draggingTip.SetActive(true);
		}
	}

	private void OnDragAction (SpriteDrag obj)
	{
		if(!m_isOver){
			Transform trigger = obj.triggerPos?obj.triggerPos : obj.dragTarget; // 碰撞检测位置
			AddFoam(trigger.position);
		}
	}

	private void OnEndDragAction (SpriteDrag obj)
	{
		if(!string.IsNullOrEmpty(dragingToolSoundPath)){
			AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
		}
		m_render.sprite = m_default;
		
		if(draggingTip){
			draggingTip.SetActive(false);
		}
	}

	void AddFoam (Vector3 worldPos)
	{
		if(foamAddContainer == null) return;
		
		// Check points are in foamAddContainer's local space, so the world trigger position is
		// converted before any distances are compared.
		Vector2 pos = foamAddContainer.InverseTransformPoint(worldPos);
		
		if(!m_isOver){
			for(int i = 0; i < foamZonePoints.Count; i++){
				Vector2 checkPointPos = foamZonePoints[i];
				// Points with identical coordinates share one key and so receive a single foam.
				string key = checkPointPos.x + "-" + checkPointPos.y;
				// The hit radius is one hundredth of gridSize.x, so a grid width of 50 gives 0.5
				// local units.
				if(!foamsDictionary.ContainsKey(key) && Vector2.Distance(pos,checkPointPos)< m_checkData.gridSize.x*0.01f){
					// 可以粘贴
					Transform foam = Instantiate(foamPrefab);
					foam.parent = foamAddContainer;
					// The foam starts at zero scale and grows over 0.3 seconds to the prefab's
					// scale plus a random amount.
					foam.localScale = Vector3.zero;
					foam.localPosition = new Vector3(checkPointPos.x + Random.Range(-randomOffset,randomOffset),
					                                 checkPointPos.y + Random.Range(-randomOffset,randomOffset), 
					                                 -foamAddContainer.childCount*0.01f);
					foam.DOScale(foamPrefab.localScale.x + Random.Range(-randomScale,randomScale),0.3f);
					foamsDictionary[key] = foam;
					
					// 添加泡泡
					if(!string.IsNullOrEmpty(addFoamSoundPath)){
						AudioManager.Instance.PlaySoundEffect(addFoamSoundPath);
					}
					
					// With 100 check points and addFoamCompleteRate 0.9, the 90th foam ends the
					// tool, and break stops any more spawning in that frame.
					float p = foamsDictionary.Count / (float)(m_checkData.checkPoints.Count);
					if(p >= addFoamCompleteRate){
						// 工具结束使用
						if(!string.IsNullOrEmpty(dragingToolSoundPath)){
							AudioManager.Instance.StopMusicByPath(dragingToolSoundPath);
						}
						
						m_Drager.canDrag = false;
						m_Drager.transform.localScale = Vector3.one;
						m_isOver = true;
						m_render.sprite = m_default;
						if(draggingTip){
							draggingTip.SetActive(false);
						}
						
						m_Drager.BackPosition();
						
						break;
					}
				}
			}
		}
		
		
		if(onProgress != null){
			// Adding 1 - addFoamCompleteRate lets progress reach 1 at the completion rate: 90 of
			// 100 foams report 0.9 + 0.1 = 1.
			onProgress(foamsDictionary.Count/(float)(m_checkData.checkPoints.Count) + (1-addFoamCompleteRate));
		}
	}

	public void RemoveFoam(Vector3 worldPos,float radius){
		Vector2 pos = foamAddContainer.InverseTransformPoint(worldPos);
		for(int i = 0; i < foamZonePoints.Count; i++){
			Vector2 checkPointPos = foamZonePoints[i];
			string key = checkPointPos.x + "-" + checkPointPos.y;
			// Keys are removed at once while the foam is still shrinking, so IsCleanOver can
			// become true before the last foam object is destroyed.
			if(foamsDictionary.ContainsKey(key) && Vector2.Distance(pos,checkPointPos)< radius){
				RemoveFoamAnim(foamsDictionary[key]);
				foamsDictionary.Remove(key);
			}
		}
		
		if(onProgress != null){
			// Removal progress is the share of check points that have no foam, and it reaches 1
			// when none remain.
			onProgress(1-foamsDictionary.Count/(float)(foamZonePoints.Count));
		}
	}

	private void RemoveFoamAnim (Transform foam)
	{
		if(!string.IsNullOrEmpty(removeFoamSoundPath)){
			AudioManager.Instance.PlaySoundEffect(removeFoamSoundPath);
		}
		foam.DOScale(0,0.25f).OnComplete(()=>{Destroy(foam.gameObject);});
	}
	
	public bool IsCleanOver(){
		return foamsDictionary.Count == 0;
	}
	
	
}
