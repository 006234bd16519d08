/*
 * Exposes the layout group's protected SetDirty, so other scripts can request a layout rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalLayoutGroupDirty : HorizontalLayoutGroup
{
    public void SetDirty()
    {
        base.SetDirty();
    }
}
