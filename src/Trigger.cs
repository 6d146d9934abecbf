/*
 * Invokes a callback when a collider with the configured tag enters this trigger, optionally
 * disabling the trigger after the first hit.
 */
using UnityEngine;

public class Trigger : MonoBehaviour
{
    [SerializeField] private bool _isOnce;
    [SerializeField] private string _objectTag;

    private System.Action _callback;
    private GameObject _gameObject;

    public void Init(System.Action callback)
    {
        _gameObject = gameObject;
        // Init must run before any matching collider enters, because the callback is only stored
        // here.
        _callback = callback;
    }

    private void OnTriggerEnter(Collider col)
    {
        if(col.CompareTag(_objectTag))
        {
            if(_isOnce)
            {
                // The object is deactivated before the callback runs, so a once trigger fires a
                // single time.
                _gameObject.SetActive(false);
            }
            _callback();
        }
    }
}
