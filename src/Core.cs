using System.Collections;
using UnityEngine;

/// <summary>
/// Starts the game scene: music, clouds, camera, drone and dialogs. Using a character plays its
/// dialog, line by line.
/// </summary>
public class Core : MonoBehaviour
{
    [SerializeField] private CloudManager _cloudManager;
    [SerializeField] private GameCamera _gameCamera;
    [SerializeField] private Drone _drone;
    [SerializeField] private Character[] _characters;
    [SerializeField] private Player _player;

    private DialogManager _dialogManager;

    private void Start()
    {
        AudioManager.instance.Init();
        AudioManager.instance.SetAudioListener(true);
        // Track 0 is at 110 BPM.
        AudioManager.instance.SetBPM(110);
        AudioManager.instance.PlayMusic(0, 64);
        _cloudManager.Init();
        _gameCamera.Init();
        _gameCamera.Activate();
        _drone.Init();
        _dialogManager = new DialogManager();
        _dialogManager.Init();
        for (int i = 0; i < _characters.Length; i++)
        {
            _characters[i].StartDialogCallback = OnStartDialog;
        }
    }

    private void OnStartDialog(int id)
    {
        StartCoroutine(_onDialog(id));
    }

    /// <summary>
    /// Each line is spoken by its character for four beats; at the end every character leaves the
    /// dialog.
    /// </summary>
    private IEnumerator _onDialog(int id)
    {
        bool isFinal = false;
        int charId = 0, lookAtId = 0, reactionId = 0, animationId = 0;
        string text = string.Empty;
        Character speaker;
        _dialogManager.StartDialog(id, false, ref isFinal);
        while (_dialogManager.GetDialogLine(ref charId, ref lookAtId, ref reactionId, ref animationId, ref text))
        {
            speaker = _characters[charId];
            speaker.StartTalk(lookAtId, reactionId, animationId, GetLookAtPosition(lookAtId));
            AudioManager.instance.PlayVoice(speaker.VoiceId);
            Debug.Log(speaker.Name + ": " + text);
            yield return new WaitForSeconds(RhythmHandler.GetTime(4));
            AudioManager.instance.StopVoice();
            speaker.EndTalk();
        }
        for (int i = 0; i < _characters.Length; i++)
        {
            _characters[i].EndDialog();
        }
    }

    /// <summary>
    /// -1 is the player and 0 or more a character's head; -2 leaves the head where it is.
    /// </summary>
    private Vector3 GetLookAtPosition(int lookAtId)
    {
        if (lookAtId == -1) return _player.GetLookAtPosition();
        if (lookAtId >= 0) return _characters[lookAtId].GetHeadPosition();
        return Vector3.zero;
    }
}
