/*
 * Owns the CharacterDialogs for five characters, loading each character's dialog JSON and id file
 * from Resources in Init. Start methods pick a dialog, reset the line cursor and clear the end
 * flag. GetDialogLine then hands out one line per call until CheckDialogEnd reports true. Race and
 * item events are broadcast to every character, and a given promise blocks the promise path of the
 * other non-zero characters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogManager
{
    private const string _dialogsURL = "Dialogs/";
    private const string _dialogIdsURL = "Ids/";
    /// <summary>
    /// Array order is the character index. Index 0 serves every announcement and is skipped when
    /// promise rights are cleared.
    /// </summary>
    private static string[] _dialogFilenames = new string[] {
        "rowan_berry",
        "elder_flower",
        "sea_buckthorn",
        "honey_ginger",
        "dandelion"
    };

    private CharacterDialogs[] _charDialogs;
    private Dialog _curDialog;

    /// <summary>
    /// Holds the line most recently returned, which CurrentCharId reads while _curDialogLineId
    /// already points at the next line.
    /// </summary>
    private int _lastDialogLineId;
    private int _curDialogLineId;
    private bool _isDialogEnded;
    
    public int CurrentCharId
    {
        get
        {
            return _curDialog.lines[_lastDialogLineId].char_id;
        }
    }

    public void Init()
    {
        _charDialogs = new CharacterDialogs[_dialogFilenames.Length];
        string url, json;
        for (int i = 0; i < _dialogFilenames.Length; i++)
        {
            url = _dialogsURL + _dialogFilenames[i];
            json = Resources.Load<TextAsset>(url).text;
            _charDialogs[i] = new CharacterDialogs(JsonUtility.FromJson<DialogData>(json).dialogs);
            url = _dialogIdsURL + _dialogFilenames[i];
            json = Resources.Load<TextAsset>(url).text;
            _charDialogs[i].InitIds(json);
        }
    }

    public void StartDialog(int charId, bool isRaceEnded, ref bool isFinal)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;
        // Checked before this dialog is fetched, so isFinal reflects only pre-final dialogs served
        // in earlier conversations.
        if (_charDialogs[charId].CheckFinal())
        {
            isFinal = true;
        }
        else
        {
            isFinal = false;
        }
        _curDialog = _charDialogs[charId].GetCurrentDialog(isRaceEnded);
        // Once a non-zero character's promise is given (or that character has none configured),
        // every other non-zero character loses CanPromise.
        if (charId > 0 && _charDialogs[charId].CheckPromised())
        {
            for(int i = 1; i < _charDialogs.Length; i++)
            {
                if(i != charId)
                {
                    _charDialogs[i].CanPromise = false;
                }
            }
        }
    }

    public void StartRaceAnnouncement(int raceId, string rOneName, string rTwoName)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;
        _curDialog = _charDialogs[0].GetRaceAnnouncement(raceId, rOneName, rTwoName);
    }

    public void StartRaceStartAnnouncement(int id)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;
        _curDialog = _charDialogs[0].GetStartAnnouncement(id);
    }

    public void StartWinAnnouncement(int raceId, string rOneName, string rTwoName)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;
        _curDialog = _charDialogs[0].GetWinAnnouncement(raceId, rOneName, rTwoName);
    }

    public void StartRaceStartRemark(int raceId, int racerId)
    {
        _isDialogEnded = false;
        _curDialogLineId = 0;
        _lastDialogLineId = 0;
        _curDialog = _charDialogs[racerId].GetStartRaceRemark(raceId);
    }

    /// <summary>
    /// Every character, including index 0, receives this, so each id file needs the race result
    /// line filled.
    /// </summary>
    public void OnRaceEnded(int raceId, int winnerId, int loserId)
    {
        for (int i = 0; i < _charDialogs.Length; i++)
        {
            _charDialogs[i].OnRaceEnd(raceId, winnerId, loserId);
        }
    }

    public void OnRaceSabotaged()
    {
        for (int i = 0; i < _charDialogs.Length; i++)
        {
            _charDialogs[i].OnRaceSabotaged();
        }
    }

    public void OnPearsEaten()
    {
        for (int i = 0; i < _charDialogs.Length; i++)
        {
            _charDialogs[i].OnPearsEaten();
        }
    }

    public bool CheckDialogEnd()
    {
        return _isDialogEnded;
    }

    public bool GetDialogLine(ref int charId, ref int lookAtId, ref int reactionId, ref int animationId, ref string text)
    {
        if (!_isDialogEnded)
        {
            charId = _curDialog.lines[_curDialogLineId].char_id;
            lookAtId = _curDialog.lines[_curDialogLineId].look_at_id;
            reactionId = _curDialog.lines[_curDialogLineId].reaction_id;
            animationId = _curDialog.lines[_curDialogLineId].animation_id;
            text = _curDialog.lines[_curDialogLineId].text;
            _lastDialogLineId = _curDialogLineId;
            if (_curDialogLineId + 1 == _curDialog.lines.Count)
            {
                _isDialogEnded = true;
            }
            else
            {
                _curDialogLineId++;
            }
            return true;
        }
        else
        {
            return false;
        }
    }
}
