using UnityEngine;

/// <summary>
/// A racer's car; the racer jumps to the driver's seat and rides it hidden.
/// </summary>
public class Car : MonoBehaviour
{
    [SerializeField] private Transform _driverPoint;

    public Vector3 GetDriverPosition()
    {
        return _driverPoint.position;
    }

    public Transform GetTransform()
    {
        return transform;
    }
}
