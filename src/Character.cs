/*
 * Drives a scene character's idle behaviour, its face during dialog, and its jumps into and out of
 * a car. Start runs Init, which caches property blocks, measures the eye and pupil UV bounds, and
 * starts looping blink and side-glance coroutines. Outside dialog, Update swaps in random poses
 * and face reactions on random timers, and FixedUpdate turns the head toward a nearby player.
 * StartTalk puts the character into dialog, which halts those idle updates until EndDialog
 * restores random defaults. Face changes go through SetFaceReaction, which records the current
 * reaction so that blinking and UpdatePupils can rebuild the same eyes open or closed.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Picks one texture cell for each facial part. MouthId indexes _mouthsOffsets (0 to 7), the eye
/// ids index _eyesOffsets (0 to 4) and the brow ids index _browsOffsets (0 to 3); an id outside
/// those ranges throws when SetFaceReaction applies it.
/// </summary>
[System.Serializable]
public class FaceReaction
{
    public int MouthId;
    public int EyeLeftId;
    public int EyeRightId;
    public int BrowLeftId;
    public int BrowRightId;

    public FaceReaction(int mouthId, int eyeLeftId, int eyeRightId, int browLeftId, int browRightId)
    {
        MouthId = mouthId;
        EyeLeftId = eyeLeftId;
        EyeRightId = eyeRightId;
        BrowLeftId = browLeftId;
        BrowRightId = browRightId;
    }
}

/// <summary>
/// _eyesRenderers, _pupilsRenderers and _browsRenderers each need at least two entries, with index
/// 0 as the left side, because Init, SetFaceReaction and the coroutines address elements 0 and 1
/// directly.
/// </summary>
public class Character : MonoBehaviour, IHintable
{
    #region Constants
    /// <summary>
    /// Radius of the world-space sphere around the character's pivot in which a collider on
    /// _attentionLayer draws the head's attention.
    /// </summary>
    private const float _attentionRadius = 4.5f;
    /// <summary>
    /// Lerp fraction applied on each physics step, so the head closes about 15% of the remaining
    /// gap per FixedUpdate and eases in rather than arriving in a fixed time.
    /// </summary>
    private const float _headTurnSpeed = 0.15f;

    /// <summary>
    /// Seconds each mouth frame is held while talking; a new value is drawn on every flap.
    /// </summary>
    private const float _minMouthTime = 0.05f;
    private const float _maxMouthTime = 0.15f;

    /// <summary>
    /// Random wait in seconds between blinks; _blinkTime is how long the eyes stay shut.
    /// </summary>
    private const float _minBlinkTime = 1.0f;
    private const float _maxBlinkTime = 5.0f;
    private const float _blinkTime = 0.1f;

    /// <summary>
    /// _lookTime is the default head-lock blend in seconds; _lookAngle caps, in degrees, how far a
    /// locked look may turn from the body's forward.
    /// </summary>
    private const float _lookTime = 0.5f;
    private const float _lookAngle = 80;

    /// <summary>
    /// Side glances: after a pause of 1 to 3 seconds, a glance happens with probability 0.2 and
    /// moves the pupils up to 0.05 on each axis over 0.2 seconds.
    /// </summary>
    private const float _sideEyeProb = 0.2f;
    private const float _sideEyeRadius = 0.05f;
    private const float _sideEyeTime = 0.2f;
    private const float _minSideEyePauseTime = 1f;
    private const float _maxSideEyePauseTime = 3f;

    /// <summary>
    /// The idle pose and the idle face each last a random 3 to 10 seconds before being replaced.
    /// </summary>
    private const float _minDefPoseTime = 3.0f;
    private const float _maxDefPoseTime = 10.0f;

    private const float _minDefFaceTime = 3.0f;
    private const float _maxDefFaceTime = 10.0f;

    /// <summary>
    /// Duration in seconds of the jump into or out of the car.
    /// </summary>
    private const float _carTime = 1.25f;

    /// <summary>
    /// Texture offsets of the eye cells in steps of 0.125 (0.5 / 4); index 4 is the only one
    /// shifted in x.
    /// </summary>
    private static readonly Vector2[] _eyesOffsets = new Vector2[]
    {
        new Vector2(0f, 0f), 
        new Vector2(0f, -0.125f),
        new Vector2(0f, -0.25f),
        new Vector2(0f, -0.375f),
        new Vector2(0.5f / 4f, 0f)
    };

    private static readonly Vector2[] _browsOffsets = new Vector2[]
    {
        new Vector2(0f, 0f), 
        new Vector2(0f, -0.125f),
        new Vector2(0f, -0.25f),
        new Vector2(0f, -0.375f)
    };

    /// <summary>
    /// Indices 0 to 3 step down in y; indices 4 to 7 repeat those y values shifted 0.125 in x.
    /// </summary>
    private static readonly Vector2[] _mouthsOffsets = new Vector2[]
    {
        new Vector2(0f, 0f), 
        new Vector2(0f, -0.125f),
        new Vector2(0f, -0.25f),
        new Vector2(0f, -0.375f),
        new Vector2(0.5f / 4f, 0f),
        new Vector2(0.5f / 4f, -0.125f),
        new Vector2(0.5f / 4f, -0.25f),
        new Vector2(0.5f / 4f, -0.375f)
    };

    /// <summary>
    /// Added to an eye offset while the eyes are shut, but only for eye ids below 4; for example,
    /// id 2 at (0, -0.25) becomes (0.125, -0.25) during a blink.
    /// </summary>
    private static readonly Vector2 _closedEyesOffsetDelta = new Vector2(0.5f / 4f, 0f);

    /// <summary>
    /// Shader property names written through the property blocks; they must match the face and
    /// pupil shaders for the writes to show.
    /// </summary>
    private const string _texOffsetName = "_TexOffset";
    private const string _pupilOffsetName = "_Offset";
    private const string _eyesAABBName = "_EyesAABB";

    /// <summary>
    /// Animator trigger used for both car jumps.
    /// </summary>
    private const string _curlTriggerName = "Curl";

    /// <summary>
    /// Peak height of the car jump and the model's total spin during it; 1080 degrees is three full
    /// turns.
    /// </summary>
    private const float _jumpHeight = 2.5f;
    private const float _jumpTurnAngle = 1080f;

    /// <summary>
    /// Limit in degrees for attention turns. It is used both to ignore a player too far off the
    /// body's forward and to clamp the head's local yaw.
    /// </summary>
    private const float _maxTurnHeadAngle = 80f;
    #endregion

    #region Events
    /// <summary>
    /// Each callback receives this character's _id. Use invokes StartDialogCallback while active,
    /// and the car coroutines invoke the car callbacks once the jump ends.
    /// </summary>
    public  Action<int> StartDialogCallback;
    public  Action<int> StartDialogNoLockCallback;
    public  Action<int> GotInCarCallback;
    public  Action<int> GotOutOfCarCallback;
    #endregion

    #region public fields
    /// <summary>
    /// Если флаг установлен, то выдавать статус о наводке на характер для открывания диалога нельзя.
    /// </summary>
    public bool IsHintBlocked;
    public int SkinId;
    public string Name;
    public int VoiceId;
    public Color NameColor;
    #endregion

    #region protected fields
    [SerializeField] protected int _id;
    [SerializeField] protected Transform _eyesPoint;
    [SerializeField] protected Transform _hintPoint;
    [SerializeField] protected Renderer _mouthRenderer;
    [SerializeField] protected SkinnedMeshRenderer[] _eyesRenderers;
    [SerializeField] protected SkinnedMeshRenderer[] _pupilsRenderers;
    [SerializeField] protected Renderer[] _browsRenderers;
    private Vector2[] _curMouthOffset;
    private Vector2[] _curBlinkOffset;
    protected string[] _curText;
    protected bool _isTalking;
    protected Coroutine _eyesCtine;
    protected Coroutine _pupilsCtine;
    #endregion
    #region private fields
    [SerializeField] private Animator _animator;
    [SerializeField] private Transform _model;
    [SerializeField] private Transform _head;
    [SerializeField] private LayerMask _attentionLayer;
    [SerializeField] private AnimationCurve _lookCurve;
    /// <summary>
    /// _faceReactions is indexed by reaction id. _defaultAnimationIds and _defaultFaceIds are the
    /// pools of trigger ids and reaction ids drawn at random outside dialog, so each needs at least
    /// one entry.
    /// </summary>
    [SerializeField] private FaceReaction[] _faceReactions;
    [SerializeField] private int[] _defaultAnimationIds;
    [SerializeField] private int[] _defaultFaceIds;
    [SerializeField] private Car _car;
    [SerializeField] private Collider _collider;
    [SerializeField] private AnimationCurve _jumpCurve;
    [SerializeField] private Transform _curlJoint;

    /// <summary>
    /// _isInDialog halts the idle pose, face and attention updates; _isActive gates them too and is
    /// cleared by pausing and by the car jump.
    /// </summary>
    private bool _isInDialog;
    private Transform _transform;
    /// <summary>
    /// One-slot buffer, so only the first collider found is followed.
    /// </summary>
    private Collider[] _attentionCols;
    /// <summary>
    /// World-space head forward captured in Init; the head returns to this direction when no player
    /// is near.
    /// </summary>
    private Vector3 _defLookDir;
    private float _angleDelta;
    private Vector3 _eyesDir;
    private Vector3 _nextLookDir;
    private Vector3 _rotation;
    /// <summary>
    /// Name of the last animator trigger set, kept so it can be reset before the next one; empty
    /// means none has been set yet.
    /// </summary>
    private string _curPoseName = string.Empty;
    private float _curMouthTime;
    private float _curBlinkTime;
    private Coroutine _mouthCtine;
    private bool _isLookLocked;
    private Vector3 _lockLookDir;
    private Vector3 _lookStartDir;
    private float _curLockLookTime;
    private int _agTextId;
    /// <summary>
    /// Progress from 0 to 1, shared by both car coroutines.
    /// </summary>
    private float _carT;
    private MaterialPropertyBlock[] _pupilsBlocks;
    private MaterialPropertyBlock _eyeLeftBlock;
    private MaterialPropertyBlock _eyeRightBlock;
    private MaterialPropertyBlock _browLeftBlock;
    private MaterialPropertyBlock _browRightBlock;
    private MaterialPropertyBlock _mouthBlock;
    /// <summary>
    /// Rest UV boxes of each eye mesh as (minX, minY, width, height); UpdatePupils shifts them by
    /// the current eye cell.
    /// </summary>
    private Vector4[] _eyesAABBs;
    private Vector4 _tempAABB;
    private AnimationClip[] _clips;
    private int _curFaceReactionId;
    /// <summary>
    /// Phase accumulators advanced by deltaTime divided by the current duration, so a value of 1
    /// means the duration has elapsed.
    /// </summary>
    private float _blinkT;
    private float _blinkBlinkT;
    private float _sideEyeT;
    private float _defPoseT;
    private float _defFaceT;
    private float _curSideEyePauseTime;
    private float _curDefPoseTime;
    private float _curDefFaceTime;
    /// <summary>
    /// _pupilOffset is the glance target, with z and w fixed at 1 from Init because only x and y
    /// ever change; _lastPupilOffset is where the current glance starts.
    /// </summary>
    private Vector4 _pupilOffset;
    private Vector4 _lastPupilOffset;
    private Vector4 _curPupilOffset;
    /// <summary>
    /// Idle position taken in Init and the car's driver seat position; the car jump interpolates
    /// between them.
    /// </summary>
    private Vector3 _idlePos;
    private Vector3 _driverPos;
    private Vector3 _tempPos;
    private Vector3 _tempAngles;
    private Transform _initialParent;
    private bool _isActive;
    #endregion

    #region Initialization
    // Use this for initialization
    void Start()
    {
        Init();
    }

    /// <summary>
    /// Must run before anything touches the face. The coroutines started here read
    /// _faceReactions[_curFaceReactionId], which is element 0 until a reaction is set, and they
    /// also read the pupil blocks that InitPupils creates.
    /// </summary>
    private void Init()
    {
        _transform = transform;
        _idlePos = _transform.position;
        // Without a car, the driver position stays at Vector3.zero.
        if(_car != null) _driverPos = _car.GetDriverPosition();
        _initialParent = _transform.parent;
        // Clips are taken from the runtime controller so that LockEyesOnPoint can sample one by
        // index.
        _clips = _animator.runtimeAnimatorController.animationClips;
        _attentionCols = new Collider[1];
        // InitPupils must come first so the pupil blocks exist before blinking calls UpdatePupils.
        InitPupils();
        _eyeLeftBlock = new MaterialPropertyBlock();
        // Reading the renderer's current block first keeps the properties already set on it when
        // later SetPropertyBlock calls replace the block.
        _eyesRenderers[0].GetPropertyBlock(_eyeLeftBlock);
        _eyeRightBlock = new MaterialPropertyBlock();
        _eyesRenderers[1].GetPropertyBlock(_eyeRightBlock);
        _browLeftBlock = new MaterialPropertyBlock();
        _browsRenderers[0].GetPropertyBlock(_browLeftBlock);
        _browRightBlock = new MaterialPropertyBlock();
        _browsRenderers[1].GetPropertyBlock(_browRightBlock);
        _mouthBlock = new MaterialPropertyBlock();
        _mouthRenderer.GetPropertyBlock(_mouthBlock);
        _pupilOffset = new Vector4(0f, 0f, 1f, 1f);
        // The first blink and glance waits are drawn before their coroutines start, because the
        // coroutines divide by them.
        _curBlinkTime = UnityEngine.Random.Range(_minBlinkTime, _maxBlinkTime);
        _eyesCtine = StartCoroutine(_onBlink());
        _curSideEyePauseTime = UnityEngine.Random.Range(_minSideEyePauseTime, _maxSideEyePauseTime);
        _pupilsCtine = StartCoroutine(_onSideEye());
        _curDefPoseTime = UnityEngine.Random.Range(_minDefPoseTime, _maxDefPoseTime);
        _curDefFaceTime = UnityEngine.Random.Range(_minDefFaceTime, _maxDefFaceTime);
        _defLookDir = _head.forward;
        _agTextId = 0;
        _isActive = true;
    }

    public void OnPause(bool state)
    {
        // Pausing stops the idle updates, attention and Use, but the blink and glance coroutines
        // keep running.
        _isActive = !state;
    }

    public void Deactivate()
    {
        // Stops every coroutine of this component, including blink and glance, before hiding the
        // object.
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Начинает работу. Определяет начальные параметры для правильной работы глаз-зрачков.
    /// </summary>
    private void InitPupils()
    {
        _eyesAABBs = new Vector4[2];
        _pupilsBlocks = new MaterialPropertyBlock[2];
        Mesh m; 
        Vector2 uvMin = new Vector2();
        Vector2 uvMax = new Vector2();
        // For each side, scans the pupil mesh UVs and then the eye mesh UVs for their bounding
        // box, stored as (minX, minY, width, height); for example, UVs spanning 0.25 to 0.5 in x
        // give x 0.25 and width 0.25.
        for (int i = 0; i < _pupilsBlocks.Length; i++)
        {
            _pupilsBlocks[i] = new MaterialPropertyBlock();
            _pupilsRenderers[i].GetPropertyBlock(_pupilsBlocks[i]);
            // Pupil part
            m = _pupilsRenderers[i].sharedMesh;
            // The sentinels are reset for each mesh so one mesh's bounds do not leak into the
            // next; a mesh with no UVs leaves these extremes in place.
            uvMin = new Vector2(float.MaxValue, float.MaxValue);
            uvMax = new Vector2(float.MinValue, float.MinValue);
            for (int j = 0; j < m.uv.Length; j++)
            {
                if (m.uv[j].x >= uvMax.x)
                    uvMax.x = m.uv[j].x;
                if (m.uv[j].y >= uvMax.y)
                    uvMax.y = m.uv[j].y;

                if (m.uv[j].x <= uvMin.x)
                    uvMin.x = m.uv[j].x;
                if (m.uv[j].y <= uvMin.y)
                    uvMin.y = m.uv[j].y;
            }
            _pupilsBlocks[i].SetVector("_PupilsAABB", new Vector4(uvMin.x, uvMin.y, uvMax.x - uvMin.x, uvMax.y - uvMin.y));
            // Eye part
            m = _eyesRenderers[i].sharedMesh;
            uvMin = new Vector2(float.MaxValue, float.MaxValue);
            uvMax = new Vector2(float.MinValue, float.MinValue);
            for (int j = 0; j < m.uv.Length; j++)
            {
                if (m.uv[j].x >= uvMax.x)
                    uvMax.x = m.uv[j].x;
                if (m.uv[j].y >= uvMax.y)
                    uvMax.y = m.uv[j].y;

                if (m.uv[j].x <= uvMin.x)
                    uvMin.x = m.uv[j].x;
                if (m.uv[j].y <= uvMin.y)
                    uvMin.y = m.uv[j].y;
            }
            _eyesAABBs[i] = new Vector4(uvMin.x, uvMin.y, uvMax.x - uvMin.x, uvMax.y - uvMin.y);
            // The pupil shader also receives the eye's box, which UpdatePupils later shifts by the
            // eye cell offset.
            _pupilsBlocks[i].SetVector(_eyesAABBName, _eyesAABBs[i]);

            // Index 0 is marked as the left eye; index 1 keeps the material's default.
            if (i == 0)
                _pupilsBlocks[i].SetFloat("_IsLeft", 1f);
            _pupilsRenderers[i].SetPropertyBlock(_pupilsBlocks[i]);
        }
        m = null;
    }
    #endregion

    #region Update
    // Update is called once per frame
    void Update()
    {
        // While paused or in dialog, neither the pose nor the face changes.
        if (_isActive)
        {
            if (_isInDialog) return;
            UpdatePose();
            UpdateFace();
        }
    }

    /// <summary>
    /// Периодически меняет позу вне диалога.
    /// </summary>
    private void UpdatePose()
    {
        // The amount above 1 is kept, so a long frame does not delay the next interval; for
        // example, 0.98 plus 0.05 gives 0.03.
        _defPoseT += Time.deltaTime / _curDefPoseTime;
        if (_defPoseT >= 1f)
        {
            _defPoseT -= 1f;
            _curDefPoseTime = UnityEngine.Random.Range(_minDefPoseTime, _maxDefPoseTime);
            // Resetting the previous trigger stops it from firing later if the animator has not
            // consumed it yet.
            if (!_curPoseName.Equals(string.Empty)) _animator.ResetTrigger(_curPoseName);
            // Triggers are named by the pose id as text; for example, id 3 sets trigger "3".
            _curPoseName = _defaultAnimationIds[UnityEngine.Random.Range(0, _defaultAnimationIds.Length)].ToString();
            _animator.SetTrigger(_curPoseName);
        }
    }

    /// <summary>
    /// Периодически меняет выражение лица вне диалога.
    /// </summary>
    private void UpdateFace()
    {
        _defFaceT += Time.deltaTime / _curDefFaceTime;
        if (_defFaceT >= 1f)
        {
            _defFaceT -= 1f;
            _curDefFaceTime = UnityEngine.Random.Range(_minDefFaceTime, _maxDefFaceTime);
            SetFaceReaction(_defaultFaceIds[UnityEngine.Random.Range(0, _defaultFaceIds.Length)]);
        }
    }

    // Called every physics step
    void FixedUpdate()
    {
        if (_isActive)
        {
            if (_isInDialog) return;
            CheckAttention();
        }
    }

    /// <summary>
    /// Проверяет игрока в радиусе, и если он есть, то поворачивает голову в его сторону, иначе - в дефолтную сторону.
    /// </summary>
    private void CheckAttention()
    {
        // Only the first collider is read, and it must carry a Player component.
        if (Physics.OverlapSphereNonAlloc(_transform.position, _attentionRadius, _attentionCols, _attentionLayer) > 0)
        {
            _nextLookDir = (_attentionCols[0].GetComponent<Player>().GetLookAtPosition() - _eyesPoint.position).normalized;
            // A player more than 80 degrees off the body's forward is ignored, and the head eases
            // back to its default.
            if (Vector3.Angle(_transform.forward, _nextLookDir) < _maxTurnHeadAngle)
            {
                _head.forward = Vector3.Lerp(_head.forward, _nextLookDir, _headTurnSpeed);
                // The local yaw is mapped from 0..360 to -180..180 and clamped to ±80; for
                // example, 270 becomes -90 and is clamped to -80, while 30 stays as it is.
                _rotation = _head.localEulerAngles;
                if (_rotation.y >= 180f) _rotation.y -= 360;
                if (_rotation.y > _maxTurnHeadAngle) _rotation.y = _maxTurnHeadAngle;
                else if (_rotation.y < -_maxTurnHeadAngle) _rotation.y = -_maxTurnHeadAngle;
                _head.localEulerAngles = _rotation;
            }
            else
                _head.forward = Vector3.Lerp(_head.forward, _defLookDir, _headTurnSpeed);
        }
        else
            _head.forward = Vector3.Lerp(_head.forward, _defLookDir, _headTurnSpeed);
    }
    #endregion

    #region Event Handling
    private void SetFaceReaction(int id)
    {
        // Stored first because UpdatePupils and both blink coroutines read the current reaction
        // from this field.
        _curFaceReactionId = id;

        _eyeLeftBlock.SetVector(_texOffsetName, _eyesOffsets[_faceReactions[id].EyeLeftId]);
        _eyesRenderers[0].SetPropertyBlock(_eyeLeftBlock);

        _eyeRightBlock.SetVector(_texOffsetName, _eyesOffsets[_faceReactions[id].EyeRightId]);
        _eyesRenderers[1].SetPropertyBlock(_eyeRightBlock);

        // The pupils follow the newly chosen eye cells in their open state.
        UpdatePupils(false);
        
        _browLeftBlock.SetVector(_texOffsetName, _browsOffsets[_faceReactions[id].BrowLeftId]);
        _browsRenderers[0].SetPropertyBlock(_browLeftBlock);

        _browRightBlock.SetVector(_texOffsetName, _browsOffsets[_faceReactions[id].BrowRightId]);
        _browsRenderers[1].SetPropertyBlock(_browRightBlock);
        
        _mouthBlock.SetVector(_texOffsetName, _mouthsOffsets[_faceReactions[id].MouthId]);
        _mouthRenderer.SetPropertyBlock(_mouthBlock);
    }

    private void UpdatePupils(bool isEyesClosed)
    {
        // Each pupil's eye box moves by the same offset as its eye cell, plus the closed-eye shift
        // for ids below 4 when the eyes are closed; for example, box x 0.1 with EyeLeftId 1 closed
        // gives x 0.1 + 0 + 0.125 = 0.225 and y lowered by 0.125.
        _tempAABB = _eyesAABBs[0];
        _tempAABB.x += _eyesOffsets[_faceReactions[_curFaceReactionId].EyeLeftId].x + (isEyesClosed && _faceReactions[_curFaceReactionId].EyeLeftId < 4 ? _closedEyesOffsetDelta.x : 0);
        _tempAABB.y += _eyesOffsets[_faceReactions[_curFaceReactionId].EyeLeftId].y + (isEyesClosed && _faceReactions[_curFaceReactionId].EyeLeftId < 4 ? _closedEyesOffsetDelta.y : 0);
        _pupilsBlocks[0].SetVector(_eyesAABBName, _tempAABB);
        _pupilsRenderers[0].SetPropertyBlock(_pupilsBlocks[0]);

        _tempAABB = _eyesAABBs[1];
        _tempAABB.x += _eyesOffsets[_faceReactions[_curFaceReactionId].EyeRightId].x + (isEyesClosed && _faceReactions[_curFaceReactionId].EyeRightId < 4 ? _closedEyesOffsetDelta.x : 0);
        _tempAABB.y += _eyesOffsets[_faceReactions[_curFaceReactionId].EyeRightId].y + (isEyesClosed && _faceReactions[_curFaceReactionId].EyeRightId < 4 ? _closedEyesOffsetDelta.y : 0);
        _pupilsBlocks[1].SetVector(_eyesAABBName, _tempAABB);
        _pupilsRenderers[1].SetPropertyBlock(_pupilsBlocks[1]);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Хинт показан - используем, вызываем диалоговое окно.
    /// </summary>
    public virtual void Use()
    {
        // Does nothing while paused or during a car jump.
        if(_isActive) StartDialogCallback(_id);
    }

    public Vector3 GetHintPosition()
    {
        return _hintPoint.position;
    }

    /// <summary>
    /// Функция для проверки возможности применения хинта
    /// </summary>
    public bool CheckHintable()
    {
        return !IsHintBlocked;
    }

    /// <summary>
    /// Начинает разговор персонажем. Устанавливает выражение лица, поворачивает голову к точке и запускает анимацию.
    /// </summary>
    public virtual void StartTalk(int lookAtId, int reactionId, int animationId, Vector3 lookAtPos)
    {
        // Entering dialog halts the idle pose, face and attention updates until EndDialog.
        if(!_isInDialog) _isInDialog = true;
        _isTalking = true;
        SetFaceReaction(reactionId);
        // lookAtId only gates the head lock: values of -2 and below skip it. animationId serves
        // both as the clip index sampled by LockEyesOnPoint and as the trigger name.
        if(lookAtId > -2) LockEyesOnPoint(animationId, lookAtPos);
        if(!_curPoseName.Equals(string.Empty)) _animator.ResetTrigger(_curPoseName);
        _curPoseName = animationId.ToString();
        _animator.SetTrigger(_curPoseName);
    }

    /// <summary>
    /// Заканчивает разговор.
    /// </summary>
    public virtual void EndTalk()
    {
        _isTalking = false;
    }

    public void EndDialog()
    {
        // Acts only once per dialog. The idle timers restart from zero with fresh durations, so
        // the first idle change comes a full interval later.
        if(_isInDialog)
        {
            _isInDialog = false;
            _defPoseT = 0f;
            _curDefPoseTime = UnityEngine.Random.Range(_minDefPoseTime, _maxDefPoseTime);
            // The pose trigger is set only while active, but the default face is always applied.
            if(_isActive)
            {
                if(!_curPoseName.Equals(string.Empty)) _animator.ResetTrigger(_curPoseName);
                _curPoseName = _defaultAnimationIds[UnityEngine.Random.Range(0, _defaultAnimationIds.Length)].ToString();
                _animator.SetTrigger(_curPoseName);
            }
            _defFaceT = 0f;
            _curDefFaceTime = UnityEngine.Random.Range(_minDefFaceTime, _maxDefFaceTime);
            SetFaceReaction(_defaultFaceIds[UnityEngine.Random.Range(0, _defaultFaceIds.Length)]);
        }
    }

    public void LockEyesOnPoint(int animClipId, Vector3 pos, float time = 0f)
    {
        _isLookLocked = true;
        // The head's current forward is recorded as the start of the blend.
        _lookStartDir = _head.forward;
        // Sampling the clip at time 0 puts the rig in the animation's starting pose, so the head
        // position used next comes from that pose.
        _clips[animClipId].SampleAnimation(gameObject, 0f);
        _lockLookDir = (pos - _head.position).normalized;
        // A target more than 80 degrees from the body's forward is replaced by the direction 80
        // degrees toward it; RotateTowards with a magnitude delta of 0 keeps it unit length.
        if(Vector3.Angle(_transform.forward, _lockLookDir) > _lookAngle)
        {
            _lockLookDir = Vector3.RotateTowards(_transform.forward, _lockLookDir, _lookAngle * Mathf.Deg2Rad, 0f); 
        }
        // A time of 0 or less falls back to the 0.5 second default.
        if(time > 0f) _curLockLookTime = time;
        else _curLockLookTime = _lookTime;
        StartCoroutine(_onLockEyesOnPoint());
    }

    public Vector3 GetHeadPosition()
    {
        return _eyesPoint.position;
    }

    public Vector3 GetPosition()
    {
        return _transform.position;
    }

    /// <summary>
    /// Персонаж уходит в машину.
    /// </summary>
    public void GetInCar()
    {
        // Clearing _isActive halts idle updates, attention and Use for the duration of the jump,
        // and the collider is disabled as well.
        _isActive = false;
        _collider.enabled = false;
        if(!_curPoseName.Equals(string.Empty)) _animator.ResetTrigger(_curPoseName);
        _curPoseName = _curlTriggerName;
        _animator.SetTrigger(_curPoseName);
        Debug.Log(_transform.name + " ANIMATOR: CURL");
        _tempAngles = _transform.localEulerAngles;
        StartCoroutine(_onGetInCar());
    }

    /// <summary>
    /// Персонаж выходит из машины.
    /// </summary>
    public void GetOutOfCar()
    {
        // The object is reactivated first, because Unity starts coroutines only on active objects.
        gameObject.SetActive(true);
        if(!_curPoseName.Equals(string.Empty)) _animator.ResetTrigger(_curPoseName);
        _curPoseName = _curlTriggerName;
        _animator.SetTrigger(_curPoseName);
        _tempAngles = _transform.localEulerAngles;
        StartCoroutine(_onGetOutOfCar());
    }
    #endregion

    #region Main game logic

    /// <summary>
    /// Процесс ухода в машину.
    /// </summary>
    private IEnumerator _onGetInCar()
    {
        // Each frame advances progress by deltaTime / 1.25 s, clamped at 1. The horizontal path
        // lerps from the idle spot to the driver seat while y is replaced by the jump curve times
        // 2.5, so at t 0.5 with a curve value of 1 the character is at world height 2.5 halfway
        // across.
        _carT = 0f;
        while(_carT < 1f)
        {
            yield return null;
            _carT += Time.deltaTime / _carTime;
            if(_carT > 1f) _carT = 1f;
            _tempPos = Vector3.Lerp(_idlePos, _driverPos, _carT);
            _tempPos.y = _jumpHeight * _jumpCurve.Evaluate(_carT);
            _transform.position = _tempPos;
            // The model spins about the curl joint by 1080 degrees times the frame's share of the
            // duration, which comes to about three turns over the jump.
            _model.RotateAround(_curlJoint.position, _transform.right, _jumpTurnAngle * (Time.deltaTime / _carTime));
        }
        // Parenting to the car and hiding happen only after the jump ends; the model's local pose
        // is then zeroed so the accumulated spin does not carry over.
        _transform.SetParent(_car.GetTransform());
        gameObject.SetActive(false);
        _model.localEulerAngles = Vector3.zero;
        _model.localPosition = Vector3.zero;
        if(GotInCarCallback != null) GotInCarCallback(_id);
    }

    /// <summary>
    /// Процесс ухода из машины.
    /// </summary>
    private IEnumerator _onGetOutOfCar()
    {
        // Mirrors the entry jump, going from the driver seat back to the idle spot.
        _carT = 0f;
        while(_carT < 1f)
        {
            yield return null;
            _carT += Time.deltaTime / _carTime;
            if(_carT > 1f) _carT = 1f;
            _tempPos = Vector3.Lerp(_driverPos, _idlePos, _carT);
            _tempPos.y = _jumpHeight * _jumpCurve.Evaluate(_carT);
            _transform.position = _tempPos;
            _model.RotateAround(_curlJoint.position, _transform.right, _jumpTurnAngle * (Time.deltaTime / _carTime));
        }
        // Once landed, trigger "0" is set, then the character becomes active again, regains its
        // collider and returns to its original parent.
        if(!_curPoseName.Equals(string.Empty)) _animator.ResetTrigger(_curPoseName);
        _curPoseName = "0";
        _animator.SetTrigger(_curPoseName);
        _isActive = true;
        _collider.enabled = true;
        _transform.SetParent(_initialParent);
        _model.localEulerAngles = Vector3.zero;
        _model.localPosition = Vector3.zero;
        if(GotOutOfCarCallback != null) GotOutOfCarCallback(_id);
    }


    /// <summary>
    /// Открывание - закрывание рта.
    /// </summary>
    private IEnumerator _onTalk()
    { 
        // Alternates the mouth between the two offsets in _curMouthOffset, each held a random 0.05
        // to 0.15 seconds; t resets to 0 on each flip, so the loop runs until the coroutine is
        // stopped.
        float t = 0f;
        bool isOpened = false;
        while (t < 1f)
        {
            yield return null;
            t += Time.deltaTime / _curMouthTime;
            if (t > 1f)
            {
                t = 0f;
                _curMouthTime = UnityEngine.Random.Range(_minMouthTime, _maxMouthTime);
                _mouthRenderer.material.mainTextureOffset = isOpened ? _curMouthOffset[0] : _curMouthOffset[1];
                isOpened = !isOpened;
            }
        }
    }

    /// <summary>
    /// Корутин глаз в дефолтном состоянии.
    /// </summary>
    private IEnumerator _onSideEye()
    {
        // After each random pause of 1 to 3 seconds, picks a new pupil target and blends to it.
        // With probability about 0.8 the target is the centre; otherwise it is a random point with
        // x and y each within ±0.05.
        _sideEyeT = 0f;
        while (_sideEyeT < 1f)
        {
            yield return null;
            _sideEyeT += Time.deltaTime / _curSideEyePauseTime;
            if (_sideEyeT > 1f)
            {
                _sideEyeT = 0f;
                _lastPupilOffset = _pupilOffset;
                if (UnityEngine.Random.Range(0, 1f) > _sideEyeProb)
                {
                    _pupilOffset.x = 0f;
                    _pupilOffset.y = 0f;
                }
                else
                {
                    _pupilOffset.x = UnityEngine.Random.Range(-_sideEyeRadius, _sideEyeRadius);
                    _pupilOffset.y = UnityEngine.Random.Range(-_sideEyeRadius, _sideEyeRadius);
                }
                // The inner loop reuses _sideEyeT as the 0.2 second blend progress before it is
                // reset for the next pause.
                while(_sideEyeT < 1f)
                {
                    yield return null;
                    _sideEyeT += Time.deltaTime / _sideEyeTime;
                    if(_sideEyeT > 1f) _sideEyeT = 1f;
                    _curPupilOffset = Vector4.Lerp(_lastPupilOffset, _pupilOffset, _sideEyeT);
                    // Both pupils receive the same offset on every frame.
                    _pupilsBlocks[0].SetVector(_pupilOffsetName, _curPupilOffset);
                    _pupilsRenderers[0].SetPropertyBlock(_pupilsBlocks[0]);
                    _pupilsBlocks[1].SetVector(_pupilOffsetName, _curPupilOffset);
                    _pupilsRenderers[1].SetPropertyBlock(_pupilsBlocks[1]);
                }
                _sideEyeT = 0;
                _curSideEyePauseTime = UnityEngine.Random.Range(_minSideEyePauseTime, _maxSideEyePauseTime);
            }
        }
    }

    /// <summary>
    /// Корутин для глаз, чтобы моргали.
    /// </summary>
    private IEnumerator _onBlink()
    {
        // Waits a random 1 to 5 seconds, swaps both eyes to the closed cell, holds it through
        // _onBlinkBlink, then draws the next wait; _blinkT is reset every cycle, so the loop ends
        // only when the coroutine is stopped.
        _blinkT = 0;
        while (_blinkT < 1f)
        {
            yield return null;
            _blinkT += Time.deltaTime / _curBlinkTime;
            if (_blinkT > 1f)
            {
                _blinkT = 0f;
                // Анимация закрытия глаз
                _eyeLeftBlock.SetVector(_texOffsetName, 
                    _eyesOffsets[_faceReactions[_curFaceReactionId].EyeLeftId] + 
                    (_faceReactions[_curFaceReactionId].EyeLeftId < 4 ? _closedEyesOffsetDelta : Vector2.zero));
                _eyesRenderers[0].SetPropertyBlock(_eyeLeftBlock);
                _eyeRightBlock.SetVector(_texOffsetName, 
                    _eyesOffsets[_faceReactions[_curFaceReactionId].EyeRightId] +
                    (_faceReactions[_curFaceReactionId].EyeRightId < 4 ? _closedEyesOffsetDelta : Vector2.zero));
                _eyesRenderers[1].SetPropertyBlock(_eyeRightBlock);
                // The pupil boxes follow the eyes into the closed cells.
                UpdatePupils(true);

                // Yielding the nested enumerator suspends this loop until the eyes reopen.
                yield return _onBlinkBlink();

                _curBlinkTime = UnityEngine.Random.Range(_minBlinkTime, _maxBlinkTime);
            }
        }
    }

    private IEnumerator _onBlinkBlink()
    {
        // Holds the closed eyes for about 0.1 seconds, then restores the open cells of the current
        // reaction. A reaction change during the hold is picked up, because the ids are read at
        // restore time.
        _blinkBlinkT = 0f;
        while(_blinkBlinkT < 1f)
        {
            yield return null;
            _blinkBlinkT += Time.deltaTime / _blinkTime;
            if(_blinkBlinkT > 1f)
            {
                _eyeLeftBlock.SetVector(_texOffsetName, _eyesOffsets[_faceReactions[_curFaceReactionId].EyeLeftId]);
                _eyesRenderers[0].SetPropertyBlock(_eyeLeftBlock);
                _eyeRightBlock.SetVector(_texOffsetName, _eyesOffsets[_faceReactions[_curFaceReactionId].EyeRightId]);
                _eyesRenderers[1].SetPropertyBlock(_eyeRightBlock);
                UpdatePupils(false);
            }
        }
    }

    /// <summary>
    /// Плавно поворачивает голову в заданном направлении взгляда.
    /// </summary>
    private IEnumerator _onLockEyesOnPoint()
    {
        Debug.Log("LOCKING CAMERA");
        // Blends the head from the recorded start direction to the locked direction over
        // _curLockLookTime, with _lookCurve shaping the progress from 0 to 1.
        float t = 0;
        while(t < 1f)
        {
            yield return null;
            t += Time.deltaTime / _curLockLookTime;
            if(t > 1f) t = 1f;
            _head.forward = Vector3.Lerp(_lookStartDir, _lockLookDir, _lookCurve.Evaluate(t));
        }
    }
    #endregion
}
