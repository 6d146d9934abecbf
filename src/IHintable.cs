/*
 * Contract for objects that report whether a hint applies and where to show it.
 */
using UnityEngine;

public interface IHintable
{
    bool CheckHintable();

    Vector3 GetHintPosition();
}
