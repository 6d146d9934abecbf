/*
 * Moves a drone through a small state machine run from Update: Launch starts LAUNCHING, which
 * eases it from its Init position to _point and then switches to FLYING, a gentle vertical bob.
 * Return starts RETURNING, which runs the same easing backwards to IDLE. Init must run before
 * Update, since it caches the start pose.
 */
using UnityEngine;
using UnityEngine.UI;

public class Drone : MonoBehaviour
{
    private const float _spinnerSpeed = 2000f;
    private const float _flyTime = 6f;
    private const float _flyDeltaY = 0.1f;
    private const float _flyDeltaAngle = 30f;

    [SerializeField]
    private Transform _point;
    [SerializeField]
    private Transform[] _spinnerTs;
    [SerializeField]
    private AnimationCurve _flyCurve;
    [SerializeField]
    private AnimationCurve _flyRotateCurve;
    [SerializeField]
    private Transform _cameraT;

    private Transform _transform;
    private Vector3 _initialPos;
    private bool _isFlying;
    /// <summary>
    /// Progress from 0 to 1 along the launch path. It is shared by launch and return, so a return
    /// started mid-launch reverses from the current point.
    /// </summary>
    private float _flyT;
    private DroneState _curState;
    private float _flyShift;
    /// <summary>
    /// Rewritten every launch and return frame so the camera keeps its Init world rotation while
    /// the drone tilts.
    /// </summary>
    private Quaternion _initialCamRotation;

    public void Init()
    {
        _transform = transform;
        _initialPos = _transform.position;
        _initialCamRotation = _cameraT.rotation;
        _curState = DroneState.IDLE;
    }

    private void Update()
    {
        if (_isFlying)
        {
            RotateSpinners();
        }
        switch (_curState)
        {
            case DroneState.IDLE: 
                break;
            case DroneState.FLYING: 
                OnFly(); 
                break;
            case DroneState.LAUNCHING: 
                OnLaunch(); 
                break;
            case DroneState.RETURNING: 
                OnReturn(); 
                break;
        }
    }

    private void RotateSpinners()
    {
        for (int i = 0; i < _spinnerTs.Length; i++)
        {
            _spinnerTs[i].Rotate(_spinnerTs[i].up, _spinnerSpeed * Time.deltaTime);
        }
    }

    private void OnLaunch()
    {
        // It takes six seconds to go from 0 to 1.
        _flyT += Time.deltaTime / _flyTime;
        if(_flyT >= 1)
        {
            _flyT = 1;
            // Storing the current time makes the sine in OnFly start at 0, so the bob begins at
            // _point with no jump.
            _flyShift = Time.time;
            _curState = DroneState.FLYING;
        }
        _cameraT.rotation = _initialCamRotation;
        _transform.position = Vector3.Lerp(_initialPos, _point.position, _flyCurve.Evaluate(_flyT));
        // Sets an absolute world rotation, pitching by the curve value times 30 degrees.
        _transform.rotation = Quaternion.Euler(Vector3.right * _flyRotateCurve.Evaluate(_flyT) * _flyDeltaAngle);
    }

    private void OnFly()
    {
        // Bobs 0.1 units up and down with a period of 2π seconds.
        _transform.position = _point.position + Vector3.up * _flyDeltaY * Mathf.Sin(Time.time - _flyShift);
    }

    private void OnReturn()
    {
        _flyT -= Time.deltaTime / _flyTime;
        if (_flyT <= 0)
        {
            _flyT = 0;
            _curState = DroneState.IDLE;
            // The spinners stop only here, when the return reaches the start pose.
            _isFlying = false;
        }
        _cameraT.rotation = _initialCamRotation;
        _transform.position = Vector3.Lerp(_initialPos, _point.position, _flyCurve.Evaluate(_flyT));
        _transform.rotation = Quaternion.Euler(Vector3.right * _flyRotateCurve.Evaluate(_flyT) * -_flyDeltaAngle);
    }

    public void Launch()
    {
        _isFlying = true;
        _curState = DroneState.LAUNCHING;
    }

    public void Return()
    {
        // The spinners keep turning because _isFlying stays true until OnReturn finishes.
        _curState = DroneState.RETURNING;
    }
}
