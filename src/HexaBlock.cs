/*
 * Base behaviour for one hexagonal cell. It shows a colour sprite, routes pointer presses to its
 * owning BlockController, and can test by raycast which map cell lies beneath it. SetController
 * must be called before the pointer handlers do anything and before GetControllerType, which reads
 * the controller directly. Collider scaling is always measured against the radii that Start
 * records once.
 */
using UnityEngine;
using System.Collections.Generic;


public class HexaBlock : MonoBehaviour
{
    [SerializeField] protected UISprite m_blockImage;
    [SerializeField] protected UISprite m_blockOutLine;

    [SerializeField] protected ParticleSystem m_blockParticle;

    [SerializeField] protected List<SphereCollider> m_colliderList;
    /// <summary>
    /// Holds the original radii filled in by Start, indexed in the same order as m_colliderList.
    /// </summary>
    protected List<float> m_colliderOrignalRadList;

    protected BlockController m_parentController;
    protected GlobalDefine.BlockColor m_nowColor = GlobalDefine.BlockColor.None;

    public static string TypeToName(GlobalDefine.BlockColor color)
    {
        switch (color)
        {
            case GlobalDefine.BlockColor.Useable_Color_Max:
                return "block_in";
            case GlobalDefine.BlockColor.Blocked_Block:
                // Blocked_Block uses the sprite named after Useable_Color_Max's value, 12.
                return "12";
            case GlobalDefine.BlockColor.Mini_Back:
                return "mini_back";
            default:
                return ((int)color).ToString();
        }
    }

    public GlobalDefine.BlockColor CurrentColor
    {
        get{ return m_nowColor; }
    }
    
    void Start()
    {
        if (null == m_colliderOrignalRadList)
        {
            m_colliderOrignalRadList = new List<float>(m_colliderList.Count);

            for (int i = 0; i < m_colliderList.Count; i++)
            {
                m_colliderOrignalRadList.Add(m_colliderList[i].radius);
            }
        }
    }

    public void MakeActive(bool status)
    {
        gameObject.SetActive(status);
    }

    public void SetColor(GlobalDefine.BlockColor color)
    {
        m_nowColor = color;

        // DontSet hides the sprite but is still stored, so CurrentColor reports DontSet
        // afterwards.
        if (color == GlobalDefine.BlockColor.DontSet)
        {
            m_blockImage.gameObject.SetActive(false);
        }
        else
        {
            m_blockImage.spriteName = TypeToName(color);
            m_blockImage.gameObject.SetActive(true);
        }
    }

    public void SetController(BlockController obj)
    {
        m_parentController = obj;
    }

    public virtual void OnPointerDown()
    {
        if (m_parentController != null && !m_parentController.IsClicked)
        {
			// A disabled bottom-list controller does not pick the block up; the press goes to
			// GameManager as a field click instead.
			if( m_parentController.CurrentType != BlockController.ControllerType.BottomListBlock_Disable)
			{
				m_parentController.OnBlockPointerDown();
			}
			else
			{
				GameManager.GetInstance.OnBlockFieldClicked();
			}
        }
    }

    public virtual void OnPointerUp()
    {
        if (m_parentController != null && m_parentController.IsClicked)
        {
            m_parentController.OnBlockPointerUp();
        }
    }

    /// <summary>
    /// 마우스에 찍힌 맵이 있으면 배경맵 객체를 리턴
    /// 찍힌 객체가 이미 사용중이면 null 리턴
    /// </summary>
    public MapBlock GetRaycastToMap(out bool isOnTheMap)
    {        
        // 자신위치 뿐만 아니라 다른맵의 위치까지 포함해서 체크한다.
        RaycastHit[] hitList = Physics.RaycastAll(transform.position, Vector3.forward);
        // isUsedPos is set by any hit on a block of a non-map controller or on a map cell holding
        // Blocked_Block. It rejects the whole position even if a free map cell was also hit.
        bool isUsedPos = false;
        MapBlock figureMapBlock = null;

        isOnTheMap = false;

        foreach (var obj in hitList)
        {
            // 맵안에 있는지 체크
            if (obj.collider.name == "MapCheck_Out")
            {
                isOnTheMap = true;
                continue;
            }

            // Colliders sit on child objects of the block, so the HexaBlock is looked up on the
            // hit transform's parent.
            HexaBlock hexaBlock = obj.transform.parent.GetComponent<HexaBlock>();

            if (hexaBlock != null)
            {   
                // 맵위치 체크
                if (hexaBlock.m_parentController.CurrentType == BlockController.ControllerType.Map)
                {
                    isOnTheMap = true;

                    // When several map cells are hit, the last one in the hit array decides the
                    // result.
                    figureMapBlock = hexaBlock as MapBlock;

                    // 이미 맵에 있는 블럭인지 체크
                    if (figureMapBlock != null && figureMapBlock.CurrentColor == GlobalDefine.BlockColor.Blocked_Block)
                    {
                        isUsedPos = true;
                    }                    
                }
                else//맵이외의 다른 위치일 경우 배치 못하도록 한다.
                {
                    isUsedPos = true;
                }
            }
        }

        // isOnTheMap stays true for a rejected position over the map, so callers can tell a
        // blocked cell apart from being off the map.
        if (isUsedPos == false && null != figureMapBlock)
        {
            Debug.DrawRay(transform.position, Vector3.forward, Color.green);
            return figureMapBlock;
        }

        Debug.DrawRay(transform.position, Vector3.forward, Color.red);
        return null;
    }

    public void PlayParticle()
    {
        m_blockParticle.Play();
    }

    public float GetDistanceOfPoint(Vector2 point)
    {
        // The position converts to Vector2, so z is ignored and the distance is measured in the xy
        // plane.
        return Vector2.Distance(transform.position, point);
    }

    public BlockController.ControllerType GetControllerType()
    {
        return m_parentController.CurrentType;
    }

    public void StartPop()
    {
        // No Rigidbody may already be present; StopPop removes the one added here.
        Rigidbody rigid = gameObject.AddComponent<Rigidbody>();

        float torqueValue = UnityEngine.Random.Range(-1000f, 1000f);        
        // The horizontal push is a random side factor in -1..1 times 35..70, plus an upward push
        // of 80..115. For example, 0.5 * 50 with an upward 100 gives (25, 100).
        Vector2 forceValue = new Vector2(Random.Range(-1f, 1f), 0) * Random.Range(35f, 70f) + Vector2.up * Random.Range(80f, 115f);

        rigid.drag = 0.1f;
        rigid.AddTorque(0f, 0f, torqueValue);
        rigid.AddForce(forceValue);
    }

    public void StopPop()
    {
        // Destroy takes effect at the end of the frame, while the rotation is reset at once.
        Destroy(gameObject.GetComponent<Rigidbody>());
        transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    public void ChangeColliderScale(float to)
    {
        if( null == m_colliderOrignalRadList)
        {
            // Calling Start here records the radii if scaling happens before Start has run.
            Start();
        }

        for (int i = 0; i < m_colliderList.Count; i++)
        {
            // Scaling starts from the original radius, not the current one: a radius of 0.5 with
            // to 2 becomes 1, and a later call with to 1 restores 0.5.
            m_colliderList[i].radius = m_colliderOrignalRadList[i] * to;
        }
    }

    public void ShowOutLine(bool enable)
    {
        if (m_blockOutLine != null)
        {
            m_blockOutLine.gameObject.SetActive(enable);
        }
    }
}
