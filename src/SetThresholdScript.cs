/*
 * Sets UICenterOnChild's next-page threshold to DragThresholdCM converted to pixels through
 * Screen.dpi, truncated to int.
 */
using UnityEngine;

public class SetThresholdScript : MonoBehaviour
{
    private void Start()
    {
        var centerOnChild = GetComponent<UICenterOnChild>();
        if (centerOnChild != null)
        {
            centerOnChild.nextPageThreshold = (int)(GlobalDefine.DragThresholdCM * Screen.dpi / GlobalDefine.InchToCm);
        }
    }
}
