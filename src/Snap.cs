using UnityEngine;

/// <summary>
/// Snaps attached object to a snap grid - by default keeps it's local position snapped
/// </summary>
[ExecuteInEditMode]
public class Snap : MonoBehaviour
{
    public bool snapPosition = false;
    public bool snapScale = false;

    public bool snapLocalPosition = true;

    public Vector3 scaleSnap = new Vector3(0.5f, 0.5f, 0.5f);
    public Vector3 positionSnap = new Vector3(0.5f, 0.5f, 0.5f);
}
