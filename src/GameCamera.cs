/*
 * Turns a camera on or off and glides its object between two points over a set time along an eased
 * curve. Init must run first to cache the components, and Move starts a glide that Update advances
 * each frame.
 */
using UnityEngine;


public class GameCamera : MonoBehaviour {


    Transform _transform;
    Camera _camera;
    float _moveTime = 0f, _moveT = 0f;
    AnimationCurve _moveCurve;
    Vector3 _moveFromPos, _moveToPos;
    bool _isMoving;



    public void Init(){
        _camera = GetComponent<Camera>();
        _transform = transform;
        Deactivate();
    }

    public void Activate(){
        _camera.enabled = true;
    }


    public void Deactivate(){
        _camera.enabled = false;
    }






    void Update(){
        if(_isMoving){
            OnMove();
        }
    }

    void OnMove(){
        // With moveTime 2, a 0.5 s frame adds 0.25 to progress. Clamping at 1 makes the last frame
        // sample the curve's end exactly.
        _moveT += Time.deltaTime/_moveTime;
        if(_moveT >= 1f){
            _isMoving = false;
            _moveT = 1f;
        }
        _transform.position = Vector3.Lerp(_moveFromPos, _moveToPos, _moveCurve.Evaluate(_moveT));
    }

    public void Move(Vector3 fromPos, Vector3 toPos, float moveTime, AnimationCurve moveCurve){
        _moveFromPos = fromPos;
        _moveToPos = toPos;
        _moveCurve = moveCurve;
        _moveTime = moveTime;
        _moveT = 0f;
        _isMoving = true;
    }


}
