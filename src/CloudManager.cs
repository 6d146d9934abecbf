/*
 * Animates a fixed pool of sprite cloud parts grouped into clouds that travel along arcs around
 * _cloudsJoint. Init builds 50 parts and 15 empty clouds and then gives each cloud a random
 * starting point on its arc. Each frame, Update advances every cloud, and a cloud that finishes
 * its arc goes back to ResetCloud. ResetCloud returns the cloud's parts to the shared free list,
 * draws new ones with random atlas tiles and sizes, and restarts the cloud on a fresh heading.
 * Init must run before the first Update, since Update walks _clouds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class CloudManager : MonoBehaviour
{
    [SerializeField]
    private GameObject _cloudPartPrefab;
    [SerializeField]
    private Transform _cloudsJoint;
    [SerializeField]
    private Material _smallCloudsMat;
    [SerializeField]
    private Material _bigCloudsMat;

    private class CloudPart
    {
        /// <summary>
        /// The scale is twice the radius, so parts are 40 units across when small and 80 units
        /// across when large.
        /// </summary>
        private const float _cloudPartSmallRadius = 20f;
        private const float _cloudPartBigRadius = 40f;
        public int Id;

        private Transform _transform;
        private MeshRenderer _renderer;
        private MaterialPropertyBlock _matBlock;

        public CloudPart(int id, GameObject go, Transform parent)
        {
            Id = id;
            _transform = go.transform;
            _renderer = go.GetComponentInChildren<MeshRenderer>();
            _matBlock = new MaterialPropertyBlock();
            // A new part starts facing world up and hidden under the given parent until a cloud
            // claims it.
            _transform.forward = Vector3.up;
            Deactivate(parent);
        }
        public void Activate()
        {
            _renderer.enabled = true;
        }
        public void Deactivate(Transform newParent)
        {
            _transform.parent = newParent;
            _renderer.enabled = false;
        }
        /// <summary>
        /// The UV offset goes through a property block on this renderer, so parts that share a
        /// material can show different atlas tiles.
        /// </summary>
        public void SetTexture(bool isLarge, Material mat, Vector4 offset)
        {
            _renderer.material = mat;
            _renderer.GetPropertyBlock(_matBlock);
            _matBlock.SetVector("_UVOffset", offset);
            _renderer.SetPropertyBlock(_matBlock);
            _transform.localScale = Vector3.one * (isLarge ? _cloudPartBigRadius : _cloudPartSmallRadius) * 2;
        }
        public void SetParent(Transform parent)
        {
            _transform.parent = parent;
        }
        /// <summary>
        /// Offsets the part from the previous part's position in a random direction around its up
        /// axis, by up to half its scale (up to 40 units for a large part). Returning the new
        /// position lets Reset chain the parts into a cluster.
        /// </summary>
        public Vector3 SetPosition(Vector3 ppos)
        {
            var nd = Quaternion.Euler(_transform.up * UnityEngine.Random.Range(0, 360f)) * _transform.forward;
            _transform.up = Vector3.up;
            _transform.localPosition = ppos + nd * UnityEngine.Random.Range(0, _transform.localScale.x * 0.5f);
            _transform.localEulerAngles = Vector3.up * UnityEngine.Random.Range(0, 360f);
            return _transform.localPosition;
        }
    }

    private class Cloud
    {
        private const float _distance = 150f;
        /// <summary>
        /// A cloud stays 150 units from the joint and sweeps 180 degrees about the x axis over 240
        /// to 480 seconds.
        /// </summary>
        private const float _maxAngle = 180f;
        private const float _minTime = 240f;
        private const float _maxTime = 480f;

        public CloudPart[] Parts;

        private Transform _transform;
        private float _time;
        private Vector3 _dir;
        private Vector3 _curDir;
        private float _t;

        public Cloud(GameObject go, Transform parent)
        {
            _transform = go.transform;
            _transform.parent = parent;
            Parts = new CloudPart[0];
        }
        /// <summary>
        /// t is the starting fraction of the arc. The part positions are built in order from the
        /// origin, each relative to the one before it.
        /// </summary>
        public void Reset(Vector3 dir, CloudPart[] parts, float t = 0)
        {
            Parts = parts;
            _t = t;
            _dir = dir;
            _time = UnityEngine.Random.Range(_minTime, _maxTime);
            Vector3 prevPartPos = Vector3.zero;
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].SetParent(_transform);
                prevPartPos = parts[i].SetPosition(prevPartPos);
                parts[i].Activate();
            }
            // With dir = forward and t = 0.5, the rotation is -90 degrees about x, which points
            // straight up, so the cloud sits at (0, 150, 0).
            _curDir = Quaternion.Euler(Vector3.left * _maxAngle * (t)) * _dir;
            _transform.localPosition = _curDir * _distance;
        }
        /// <summary>
        /// Returns true once the arc is complete, leaving the cloud at its final position; the
        /// caller then resets it.
        /// </summary>
        public bool UpdatePosition()
        {
            _t += Time.deltaTime / _time;
            if (_t >= 1)
            {
                _t = 1;
                return true;
            }
            _curDir = Quaternion.Euler(Vector3.left * _maxAngle * (_t)) * _dir;
            _transform.localPosition = _curDir * _distance;
            // Keeps the cloud's up axis pointing away from the joint so its parts lie tangent to
            // the arc.
            _transform.up = _transform.localPosition.normalized;
            return false;
        }
    }

    /// <summary>
    /// Fifteen clouds with up to four parts each could need 60 parts, which is more than this pool
    /// of 50 holds, so ResetCloud clamps the count.
    /// </summary>
    private const int _cloudPartsCount = 50;
    private const int _cloudCount = 15;
    /// <summary>
    /// With a 1024 atlas and 256 tiles, the atlas is a 4 by 4 grid.
    /// </summary>
    private const int _cloudTexWidth = 1024;
    private const int _smallCloudSpriteWidth = 256;
    private const int _bigCloudSpriteWidth = 256;
    private const float _cloudSpawnAngle = 70f;

    private const int _minCloudPartsCount = 2;
    private const int _maxCloudPartsCount = 5;
    private Cloud[] _clouds;
    private CloudPart[] _cloudParts;
    private Transform _transform;
    private List<int> _curCloudPartIds;

    /// <summary>
    /// All parts start in the free list. The parts must exist before InitClouds, because ResetCloud
    /// draws from that list.
    /// </summary>
    public void Init()
    {
        _transform = transform;
        _curCloudPartIds = new List<int>();
        _clouds = new Cloud[_cloudCount];
        _cloudParts = new CloudPart[_cloudPartsCount];
        GameObject go;
        for (int i = 0; i < _cloudPartsCount; i++)
        {
            go = Instantiate(_cloudPartPrefab);
            _cloudParts[i] = new CloudPart(i, go, _cloudsJoint);
            _curCloudPartIds.Add(i);
        }
        for (int i = 0; i < _cloudCount; i++)
        {
            go = new GameObject("Cloud_" + i);
            _clouds[i] = new Cloud(go, _cloudsJoint);
        }
        InitClouds();
    }

    /// <summary>
    /// Clouds are reset in index order, so the last clouds have the smallest free list to draw
    /// from.
    /// </summary>
    private void InitClouds()
    {
        for (int i = 0; i < _clouds.Length; i++)
        {
            ResetCloud(i, true);
        }
    }

    private void Update()
    {
        for (int i = 0; i < _clouds.Length; i++)
        {
            if (_clouds[i].UpdatePosition())
            {
                ResetCloud(i, false);
            }
        }
    }

    /// <summary>
    /// Frees the cloud's old parts first so they can be drawn again right away. For a new cloud,
    /// Parts is empty and nothing is freed.
    /// </summary>
    private void ResetCloud(int cid, bool withRandomPos)
    {
        for (int i = 0; i < _clouds[cid].Parts.Length; i++)
        {
            _curCloudPartIds.Add(_clouds[cid].Parts[i].Id);
            _clouds[cid].Parts[i].Deactivate(_cloudsJoint);
        }

        // The integer Range excludes its maximum, so a cloud gets 2 to 4 parts, and fewer (down to
        // zero) when the free list runs short.
        int count = UnityEngine.Random.Range(_minCloudPartsCount, _maxCloudPartsCount);
        if (count > _curCloudPartIds.Count)
        {
            count = _curCloudPartIds.Count;
        }

        CloudPart[] parts = new CloudPart[count];

        int tid;
        for (int i = 0; i < count; i++)
        {
            tid = UnityEngine.Random.Range(0, _curCloudPartIds.Count);
            parts[i] = _cloudParts[_curCloudPartIds[tid]];
            // Removing the drawn id keeps one part from being shared by two clouds.
            _curCloudPartIds.RemoveAt(tid);
            // The same variable is reused as a coin flip: 1 gives the large scale and
            // _bigCloudsMat, 0 gives the small scale and _smallCloudsMat.
            tid = UnityEngine.Random.Range(0, 2);
            int textureSize = tid == 1 ? _smallCloudSpriteWidth : _bigCloudSpriteWidth;
            // Each offset component is a tile index from 0 to 3 times 0.25, and zw hold the tile
            // size of 0.25; for example, tiles (2, 1) give (0.5, 0.25, 0.25, 0.25).
            parts[i].SetTexture(tid == 1, tid == 1 ? _bigCloudsMat : _smallCloudsMat,
                new Vector4(textureSize * UnityEngine.Random.Range(0, _cloudTexWidth / textureSize) / (float)_cloudTexWidth,
                textureSize * UnityEngine.Random.Range(0, _cloudTexWidth / textureSize) / (float)_cloudTexWidth,
                textureSize / (float)_cloudTexWidth, textureSize / (float)_cloudTexWidth));
        }

        // The heading is yawed up to 70 degrees either side of forward.
        Vector3 dir = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-_cloudSpawnAngle, _cloudSpawnAngle)) * Vector3.forward;
        // At Init, clouds start somewhere in the first 90 percent of their arc so they do not all
        // appear together; recycled clouds start at 0.
        _clouds[cid].Reset(dir, parts, withRandomPos ? UnityEngine.Random.Range(0f, 0.9f) : 0f);
    }
}
