/*
 * Loading screen that loads the scene at build index 1 asynchronously while bobbing a bus image up
 * and down and sliding a next icon sideways.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingHandler : MonoBehaviour
{
    private const float _busDeltaY = 3f;
    private const float _nextIconDeltaX = 3f;
    [SerializeField] private RectTransform _busT, _nextIconT;

    private AsyncOperation _loadAsync;
    private Vector2 _initialBusPos;
    private Vector2 _initialNextIconPos;

    // Start is called before the first frame update
    void Start()
    {
        // Offsets are added to these start positions, so the images oscillate around where they
        // were laid out.
        _initialBusPos = _busT.anchoredPosition;
        _initialNextIconPos = _nextIconT.anchoredPosition;
        StartCoroutine(_onLoad());
    }

    // Update is called once per frame
    void Update()
    {
        UpdateBus();
    }

    private void UpdateBus()
    {
        // Both use sin(time * 4), so they move in step with a period of about 1.57 seconds and
        // swing up to 3 units each way.
        _busT.anchoredPosition = _initialBusPos + (Vector2.up * (Mathf.Sin(Time.time * 4) * _busDeltaY));
        _nextIconT.anchoredPosition = _initialNextIconPos + (Vector2.right * (Mathf.Sin(Time.time * 4) * _nextIconDeltaX));
    }

    private IEnumerator _onLoad()
    {
        _loadAsync = SceneManager.LoadSceneAsync(1);

        while(_loadAsync.isDone == false)
        {
            yield return null;
        }
    }
}
