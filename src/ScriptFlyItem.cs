/*
 * Moves an icon in a straight line from a start point to an end point over m_Duration seconds.
 * init_fly sets the two ends, the end delegate and the sprite, and Update then advances the time
 * each frame. When the time is up, it disables itself, runs the delegate once and destroys its
 * object.
 */
using UnityEngine;

/// <summary>
/// An item icon flying from where it was bought to its counter; at the end it runs its delegate and
/// destroys itself.
/// </summary>
public class ScriptFlyItem : MonoBehaviour
{
    public UISprite m_Icon;
    public float m_Duration = 0.6f;

    private Vector3 m_pos_start;
    private Vector3 m_pos_end;
    private EventDelegate m_end_ED;
    private float m_time;

    public void init_fly(MonoBehaviour _sender, Vector3 _pos_start, Vector3 _pos_end, string _item_id, EventDelegate _end_ED)
    {
        this.m_pos_start = _pos_start;
        this.m_pos_end = _pos_end;
        this.m_end_ED = _end_ED;
        this.m_Icon.transform.position = _pos_start;

        // A negative row means no match, and the icon keeps the sprite it already had.
        int row = IXVIRO.I.Table_FindRow("item", 0, _item_id);
        if (row >= 0)
        {
            this.m_Icon.spriteName = IXVIRO.I.Table_Text("item", 3, row);
        }
    }

    private void Update()
    {
        this.m_time += Time.deltaTime;
        // Lerp clamps its fraction to 0..1, so a frame that overshoots m_Duration still lands
        // exactly on the end; for example, m_time 0.3 of 0.6 puts the icon halfway.
        this.m_Icon.transform.position = Vector3.Lerp(this.m_pos_start, this.m_pos_end, this.m_time / this.m_Duration);
        if (this.m_time < this.m_Duration)
        {
            return;
        }

        // Destroy takes effect only at the end of the frame, and disabling first keeps Update from
        // running the delegate a second time.
        this.enabled = false;
        if (this.m_end_ED != null)
        {
            this.m_end_ED.Execute();
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
