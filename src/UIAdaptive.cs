using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On the Canvas root: Adaptive applies adjustor to the CanvasScaler, 0 matching the width and 1
/// the height.
/// </summary>
public class UIAdaptive : MonoBehaviour
{
    public float adjustor = 1;

    public void Adaptive()
    {
        GetComponent<CanvasScaler>().matchWidthOrHeight = adjustor;
    }
}
