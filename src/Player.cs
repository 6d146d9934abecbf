using UnityEngine;

/// <summary>
/// Characters that notice the player turn their heads to its look-at point.
/// </summary>
public class Player : MonoBehaviour
{
    [SerializeField] private Transform _lookAtPoint;

    public Vector3 GetLookAtPosition()
    {
        return _lookAtPoint.position;
    }
}
