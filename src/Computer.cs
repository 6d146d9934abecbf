/*
 * Interactable that fires the OnUse callback when used and reports its cached position as the hint
 * point.
 */
using System;
using UnityEngine;

public class Computer : MonoBehaviour, IHintable, IUsable
{
    public Action OnUse;
    private bool IsHintBlocked;
    private Transform _transform;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        _transform = transform;
    }

    public void Use()
    {
        OnUse.Invoke();
    }

    /// <summary>
    /// Calling Use() with no arguments binds to the parameterless overload, so this one runs only
    /// when a transform is passed explicitly.
    /// </summary>
    public void Use(Transform joint = null)
    {
    }

    public Vector3 GetHintPosition()
    {
        return _transform.position;
    }

    public bool CheckHintable()
    {
        return !IsHintBlocked;
    }
}
