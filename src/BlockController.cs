/*
 * Builds and drives one hexagonal piece made of pooled cell objects, with its layout and input
 * handling chosen by ControllerType. InitializeController must run first: it binds the pool to a
 * prefab under this transform and hides the cells, after which CreateBlockAt places cells one by
 * one on an offset grid. While a piece is dragged, GetRaycastToMap asks each cell which map cell
 * lies beneath it and remembers the first hit, which MoveToLastTarget later uses to snap the
 * piece; MoveToZeroPosition instead animates it back to the spot saved by SetOrgPositionNow.
 * Pointer events are forwarded to GameManager according to type, and most other methods pass one
 * call on to every active cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BlockController : MonoBehaviour
{
    // 이 컨트롤러가 어떤 타입인지 지정합니다.
    public enum ControllerType
    {
        None = 0,
        Map,                    // 모양있는 맵 타입.        
        NormalBlock,            // 보드상에 놓여지는 블럭, 움직이는 블럭과 TYPE은 같음.
        MovingBlock,            // 실제 필드에 있는 움직이는 블럭, NormalBlock과 TYPE은 같음.
        HintBlock,              // 회전용 힌트 스테이지.
        BottomListBlock_Enable, // 아래 리스트에 있으며 사용 가능한 블럭.
        BottomListBlock_Disable // 아래 리스트에 있으며 사용 불가능한 블럭.
    }

    protected ControllerType m_type;

    /// <summary>
    /// Outer half-size of a hex cell: CreateBlockAt spaces columns 1.5 times this apart, so 45
    /// gives 67.5 units between column centres.
    /// </summary>
    public static readonly float HalfOfRangeOut_Normal = 45f;
    public static readonly float HalfOfRangeOut_Map = 45f;
    public static readonly float HalfOfRangeOut_Field = 15f;

    /// <summary>
    /// Inner half-size of a hex cell: rows are twice this apart and odd columns drop by it once, so
    /// 38 gives 76 units per row and a 38-unit offset.
    /// </summary>
    public static readonly float HalfOfRangeIn_Normal = 38f;
    public static readonly float HalfOfRangeIn_Map = 38f;
    /// <summary>
    /// Outer value times sin 60°, about 15 × 0.866 ≈ 12.99, the inner radius of a regular hexagon
    /// with that outer radius.
    /// </summary>
    public static readonly float HalfOfRangeIn_Field = HalfOfRangeOut_Field * Mathf.Sin(60 * Mathf.Deg2Rad);

    protected int m_id = -1;

    // 블럭 돌깍이 오브젝트.
    protected GameObjectPool m_blockList = new GameObjectPool();

    // 블럭 자신의 색상.
    protected GlobalDefine.BlockColor m_color = GlobalDefine.BlockColor.None;

    protected bool m_isClicked = false;

    // 이 블록을 움직일 수 있나?
    protected bool m_isCanMove = true;

    /// <summary>
    /// Set by GetRaycastToMap to the map cell under the first active cell, cleared when a
    /// NormalBlock is pressed, and read by MoveToLastTarget; null means no valid drop target is
    /// known.
    /// </summary>
    protected MapBlock m_lastMapToChecked = null;

    protected Vector2 m_zeroPosition = Vector2.zero;

    /// <summary>
    /// Running return animation, kept so a new MoveToZeroPosition call can stop it before starting
    /// another.
    /// </summary>
    Coroutine m_MoveToOrignalPosCoroutine = null;

    public int Id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public ControllerType CurrentType
    {
        get { return m_type; }
        set { m_type = value; }
    }

    public GlobalDefine.BlockColor CurrentColor
    {
        get { return m_color; }
    }

    public bool IsCanMove
    {
        get { return m_isCanMove; }
        set { m_isCanMove = value; }
    }
    
    public bool IsClicked
    {
        get { return m_isClicked; }
        set { m_isClicked = value; }
    }

    /// <summary>
    /// Must run before the other cell operations: it records type and base colour, binds the pool
    /// to blockPrefab parented under this transform, and hides the pooled cells.
    /// </summary>
    public void InitializeController(GameObject blockPrefab, 
        ControllerType type, GlobalDefine.BlockColor color)
    {
        m_type = type;
        m_color = color;
        
        m_blockList.Initialize(blockPrefab, transform);

        MakeAllBlocksInactive();
    }

    public void MakeAllBlocksInactive()
    {
        m_blockList.DisableAllObjects();
    }

    /// <summary>
    /// Stores the colour so later CreateBlockAt calls without an explicit colour use it, and
    /// recolours the cells already active.
    /// </summary>
    public void ChangeColor(GlobalDefine.BlockColor color)
    {
        m_color = color;

        int length = m_blockList.ActiveCount();
        for (int i = 0; i < length; i++)
        {
            m_blockList.GetDirectComponent<HexaBlock>(i).SetColor(color);
        }
    }    

    public void SetOrgPositionNow()
    {
        m_zeroPosition = transform.localPosition;
    }

    /// <summary>
    /// Takes the pool entry at index ActiveCount, activates it, ties it to this controller and
    /// places it at column x and row y relative to the centre; odd columns, negative ones included
    /// through Mathf.Abs, sit half a row lower. With NormalBlock spacing and a zero centre, (1, 0)
    /// lands at (67.5, -38) and (2, 1) at (135, -76). A type outside the switch, such as None or
    /// MovingBlock, leaves the cell at the origin, and a None colour falls back to the controller's
    /// own.
    /// </summary>
    public HexaBlock CreateBlockAt(int x, int y,
        float centerX = 0, float centerY = 0, GlobalDefine.BlockColor color = GlobalDefine.BlockColor.None)
    {
        Vector2 position = Vector2.zero;

        // 블럭의 육각형 오브젝트는 기본적으로 원점을 기준으로 동일한 간격으로 붙여져 있어야 한다.
        // 기준되는 간격에 변동사항이 생긴다면 큰일난다.

        bool xIsSingle = (Mathf.Abs(x) % 2) == 1;

        switch (m_type)
        {
            case ControllerType.NormalBlock:
                position.x = HalfOfRangeOut_Normal * 1.5f * (x - centerX);
                position.y = -(HalfOfRangeIn_Normal * (y - centerY) * 2) - (xIsSingle ? HalfOfRangeIn_Normal : 0);
                break;

            case ControllerType.Map:
            case ControllerType.HintBlock:
                position.x = HalfOfRangeOut_Map * 1.5f * (x - centerX);
                position.y = -(HalfOfRangeIn_Map * (y - centerY) * 2) - (xIsSingle ? HalfOfRangeIn_Map : 0);
                break;

            case ControllerType.BottomListBlock_Enable:
            case ControllerType.BottomListBlock_Disable:
                position.x = HalfOfRangeOut_Field * 1.5f * (x - centerX);
                position.y = -(HalfOfRangeIn_Field * (y - centerY) * 2) - (xIsSingle ? HalfOfRangeIn_Field : 0);
                break;
        }

        HexaBlock block = m_blockList.GetDirectComponent<HexaBlock>(m_blockList.ActiveCount());
        block.MakeActive(true);
        block.SetController(this);

        block.transform.localPosition = position;

        if (color == GlobalDefine.BlockColor.None)
        {
            block.SetColor(m_color);
        }
        else
        {
            block.SetColor(color);
        }
		return block;
    }

    /// <summary>
    /// Returns the map cells under each active cell in cell order, or null when any cell hits
    /// nothing or two cells hit the same map cell by BlockId. The loop keeps going after a failure
    /// so isOnTheMap still turns true if any cell reported being over the map.
    /// </summary>
    public List<MapBlock> GetRaycastToMap(out bool isOnTheMap)
    {
        int length = m_blockList.ActiveCount();
        List<MapBlock> targets = new List<MapBlock>(length);
        isOnTheMap = false;

        for (int i = 0; i < length; ++i)
        {
            bool isOnMap = false;
            MapBlock raycastInfo = m_blockList.GetDirectComponent<HexaBlock>(i).GetRaycastToMap(out isOnMap);

            if (isOnMap)
                isOnTheMap = true;

            if (targets != null)
            {
                if (raycastInfo == null)
                {
                    targets = null;
                }
                else if (targets.Any(block => block.BlockId == raycastInfo.BlockId))
                {
                    targets = null;
                }
                else
                {
                    targets.Add(raycastInfo);
                }
            }
        }

        if (targets != null)
        {
            m_lastMapToChecked = targets[0];
        }

        return targets;
    }

    /// <summary>
    /// Sets x and y scale to the same value with z forced to 1, and returns this so calls can be
    /// chained.
    /// </summary>
    public BlockController SetScale(float scale)
    {
        Vector3 scale_ = transform.localScale;
        scale_.x = scale;
        scale_.y = scale;
        scale_.z = 1;
        transform.localScale = scale_;

        return this;
    }

    /// <summary>
    /// Ignored while movement is locked. An enabled bottom-list piece reports a field press, a
    /// board piece forgets its last drop target and reports a move start, and other types only set
    /// IsClicked.
    /// </summary>
    public virtual void OnBlockPointerDown()
    {
        if (!m_isCanMove)
            return;
        
        IsClicked = true;

        switch (m_type)
        {
            case ControllerType.BottomListBlock_Enable:
                GameManager.GetInstance.OnFieldBlockDown(m_id);
                break;

            case ControllerType.NormalBlock:
                m_lastMapToChecked = null;
                GameManager.GetInstance.OnPieceMoveStart(m_id);
                break;
        }
    }

    /// <summary>
    /// Also ignored while movement is locked. Only a BottomListBlock_Disable piece reports a field
    /// release and a NormalBlock reports a move end; other types, BottomListBlock_Enable included,
    /// only clear IsClicked.
    /// </summary>
    public virtual void OnBlockPointerUp()
    {
        if (!m_isCanMove)
            return;
        
        IsClicked = false;

        switch (m_type)
        {
            case ControllerType.BottomListBlock_Disable:
                GameManager.GetInstance.OnFieldBlockUp(m_id);
                break;

            case ControllerType.NormalBlock:
                GameManager.GetInstance.OnPieceMoveEnd(m_id);
                break;
        }
    }

    /// <summary>
    /// Stops any running return animation first so two coroutines never write the transform at
    /// once; callback runs when the piece arrives.
    /// </summary>
    public void MoveToZeroPosition(System.Action callback)
    {
        if (m_MoveToOrignalPosCoroutine != null)
        {
            StopCoroutine(m_MoveToOrignalPosCoroutine);
        }

        m_MoveToOrignalPosCoroutine = StartCoroutine(MoveToZeroPosition_Coroutine(callback));
    }

    /// <summary>
    /// Moves at a fixed 5000 units per second while shrinking toward scale 0.35, so a 1000-unit gap
    /// takes 0.2 s. When the piece already sits at its origin, targetTime is 0 and the loop is
    /// skipped, so the final snap and callback come straight away.
    /// </summary>
    IEnumerator MoveToZeroPosition_Coroutine(System.Action callback)
    {
        float countTime = 0;
        Vector2 currentPos = transform.localPosition;
        Vector2 currentScale = transform.localScale;
        Vector2 targetScale = new Vector2(0.35f, 0.35f);
        float targetTime = Vector3.Distance(currentPos, m_zeroPosition) / 5000;

        while (countTime < targetTime)
        {
            transform.localPosition = Vector2.Lerp(currentPos, m_zeroPosition, countTime / targetTime);
            transform.localScale = Vector2.Lerp(currentScale, targetScale, countTime / targetTime);

            countTime += Time.deltaTime;
            yield return null;
        }

        // Position and scale are snapped to their targets at the end.
        transform.localPosition = m_zeroPosition;
        transform.localScale = targetScale;

        // Cleared before the callback, so a MoveToZeroPosition call made from the callback starts
        // fresh without stopping this finishing coroutine.
        m_MoveToOrignalPosCoroutine = null;

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Shifts the whole piece in x and y by the gap between the remembered map cell and pool entry
    /// 0, so that cell lands on the map cell and the rest follow; z stays as it was.
    /// </summary>
    public void MoveToLastTarget()
    {
        if (m_lastMapToChecked != null)
        {
            Vector3 moveVector = m_lastMapToChecked.transform.position - m_blockList.Get(0).transform.position;
            Vector3 lastPos = transform.position;

            lastPos.x += moveVector.x;
            lastPos.y += moveVector.y;

            transform.position = lastPos;
        }
    }

    public void SetBlocksScale(float value)
    {
        Vector3 scale = new Vector3(value, value, 1);

        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.Get(i).transform.localScale = scale;
        }
    }

    public void Map_SetToColor(List<MapBlock> targets, GlobalDefine.BlockColor colorTo)
    {
        if (CurrentType != ControllerType.Map)
            return;

        foreach (MapBlock mapBlock in targets)
        {
            mapBlock.SetTargetBlockImg(colorTo);
        }
    }

    /// <summary>
    /// Reads the pool entries as MapBlock, so it suits Map controllers. Returns false at the first
    /// cell not covered by a block, and true when all are covered or none are active.
    /// </summary>
    public bool Map_CheckGameEndRaycast()
    {
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            if (!m_blockList.GetDirectComponent<MapBlock>(i).CheckMapRaycastIsHitByBlock())
                return false;
        }

        return true;
    }

    /// <summary>
    /// Only NormalBlock pieces play particles; the pop and outline methods below have no type
    /// check.
    /// </summary>
    public void Normal_PlayParticle()
    {
        if(CurrentType != ControllerType.NormalBlock)
            return;

        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.GetDirectComponent<HexaBlock>(i).PlayParticle();
        }
    }

    public void Normal_StartBlockPop()
    {
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.GetDirectComponent<HexaBlock>(i).StartPop();
        }
    }

    public void Normal_StopBlockPop()
    {
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.GetDirectComponent<HexaBlock>(i).StopPop();
        }
    }

    public void Normal_ShowOutLine(bool enable)
    {
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.GetDirectComponent<HexaBlock>(i).ShowOutLine(enable);
        }
    }

    /// <summary>
    /// Adds the TweenScale once as a 1.5-to-1 scale-down over 0.33 s, then on each call rewinds and
    /// plays it forward, so repeated calls restart the pulse.
    /// </summary>
    public void Hint_ScaleTween()
    {
        TweenScale tweener = gameObject.GetComponent<TweenScale>();
        
        if (tweener == null)
        {
            tweener = gameObject.AddComponent<TweenScale>();

            tweener.from = new Vector3(1.5f, 1.5f, 1.5f);
            tweener.to = Vector3.one;
            tweener.style = UITweener.Style.Once;
            tweener.duration = 0.33f;
        }

        tweener.ResetToBeginning();
        tweener.tweenFactor = 0;
        tweener.PlayForward();
    }

    public void Hint_SetFlicker(bool enable)
    {
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.GetDirectComponent<HintBlock>(i).SetBlockFlicker(enable);
        }
    }

    public void SetColliderScale(float to)
    {
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            m_blockList.GetDirectComponent<HexaBlock>(i).ChangeColliderScale(to);
        }
    }

    /// <summary>
    /// Returns the smallest absolute distance from pointer to any active cell, or -1 when none are
    /// active; a negative standard means no cell was seen yet. Distances 3, -1 and 5 give 1.
    /// </summary>
    public float GetNearValueOfPointer(Vector2 pointer)
    {
        float standard = -1f;
        
        for (int i = 0, length = m_blockList.ActiveCount(); i < length; ++i)
        {
            float distance = m_blockList.GetDirectComponent<HexaBlock>(i).GetDistanceOfPoint(pointer);

            if(distance < 0)            
                distance = -distance;            

            if (standard < 0)
            {
                standard = distance;
            }
            else
            {
                if (distance < standard)
                {
                    standard = distance;
                }
            }
        }

        return standard;
    }
}
