/*
 * Map cell that keeps an id, shows the colour of the block expected on it, and reports whether it
 * is occupied. A Blocked_Block colour, or a NormalBlock collider in front of the cell, counts as
 * occupied.
 */
using UnityEngine;

public class MapBlock : HexaBlock
{
    [SerializeField] private UISprite m_targetBlockImg;

    int m_blockId = -1;

    public int BlockId
    {
        get{ return m_blockId; }
        set { m_blockId = value; }
    }

    public void SetTargetBlockImg(GlobalDefine.BlockColor color)
    {        
        if (color == GlobalDefine.BlockColor.DontSet)
        {
            m_targetBlockImg.spriteName = string.Empty;
            m_targetBlockImg.gameObject.SetActive(false);
        }
        else
        {
            m_targetBlockImg.spriteName = HexaBlock.TypeToName(color);
            m_targetBlockImg.gameObject.SetActive(true);
        }
    }
    
    public bool CheckMapRaycastIsHitByBlock()
    {   
        if (m_nowColor == GlobalDefine.BlockColor.Blocked_Block)
        {
            return true;
        }

        // The ray starts one unit toward +z and casts back toward -z, catching the colliders of
        // blocks lying over the cell. Each hit's HexaBlock is read from its parent transform.
        RaycastHit[] hitList = Physics.RaycastAll(transform.position + Vector3.forward, Vector3.back);
        foreach (var obj in hitList)
        {
            HexaBlock hexaBlock = obj.transform.parent.GetComponent<HexaBlock>();

            if (hexaBlock != null)
            {
                if (hexaBlock.GetControllerType() == BlockController.ControllerType.NormalBlock)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
