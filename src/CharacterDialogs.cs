/*
 * Serves one character's dialogs in game order from a list of dialogs loaded from JSON and a
 * plain-text id file that InitIds turns into index fields. InitIds must run first, because it
 * creates the stacks that GetCurrentDialog and the race and event hooks use. GetCurrentDialog
 * walks a fixed priority: the greeting once, then pending race result comments, then a shuffled
 * stack of main remarks, then the promise, pre-final and final dialogs, and random silence lines
 * otherwise. Race and win announcements are returned as copies with racer names filled in, while
 * the other getters return the stored dialogs.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CharacterDialogs
{
    /// <summary>
    /// These tags are replaced with racer names only by GetRaceAnnouncement and GetWinAnnouncement.
    /// </summary>
    private const string _racerOneTag = "{r1}";
    private const string _racerTwoTag = "{r2}";
    /// <summary>
    /// An id line holding exactly this is skipped, so its field keeps its default value; for the
    /// greeting, promise and pre-final ids the matching cursor then stays at -1.
    /// </summary>
    private const string _emptyIdLine = "-";

    private int _greetingsId;
    private int[] _raceAnnouncementIds;
    private int[] _winAnnouncementIds;
    private int[] _startAnnouncementIds;
    /// <summary>
    /// Indexed [racer][race][variant]; OnRaceEnd reads variant 0 for the winner and variant 1 for
    /// the loser.
    /// </summary>
    private int[][][] _raceResultCommentIds;
    private int _raceEditorRemarkId;
    private int _foodRemarkId;
    private int _raceSabotageRemarkId;
    private int _atePearsId;
    private int[] _personalIds;
    private int[] _silenceIds;
    private int _promiseId;
    private int _preFinalId;
    private int _finalId;
    private int[] _raceStartRemarkIds;
    
    private List<Dialog> _dialogs;
    /// <summary>
    /// Popped by GetCurrentDialog after the greeting and any race comments; OnRaceSabotaged and
    /// OnPearsEaten push onto its top so their remark comes next.
    /// </summary>
    private Stack<int> _curMainIds;
    private Stack<int> _curRaceResultCommentIds;

    /// <summary>
    /// These cursors hold an index into _dialogs until that dialog is handed out, and -1 once it
    /// has been used or was never configured.
    /// </summary>
    private int _curGreetingsId = -1;
    private int _curPromiseId = -1;
    private int _curPreFinalId = -1;
    private bool _canPromise;

    public CharacterDialogs(List<Dialog> dialogs)
    {
        _dialogs = dialogs;
    }

    public bool CanPromise
    {
        get
        {
            return _canPromise;
        }
        set
        {
            _canPromise = value;
        }
    }

    /// <summary>
    /// Lines are taken by position, split on "\r\n" or "\n": 0 greeting, 1 race announcements, 2
    /// win announcements, 3 start announcements, 4 race result comments, 5 editor remark, 6 food
    /// remark, 7 sabotage remark, 8 pears remark, 9 personal remarks, 10 silence, 11 promise, 12
    /// pre-final, 13 final, 14 race start remarks. Comma lines hold several ids, and every id is a
    /// position in _dialogs. At least 15 lines are required.
    /// </summary>
    public void InitIds(string idData)
    {
        List<int> tempMainIds = new List<int>();
        string[] lines = idData.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
        string[] tempLine;
        // Calling InitIds again resets the promise flag and both stacks, which restarts the main
        // conversation.
        _canPromise = true;
        _curMainIds = new Stack<int>();
        _curRaceResultCommentIds = new Stack<int>();
        if (!lines[0].Equals(_emptyIdLine))
        {
            _greetingsId = int.Parse(lines[0]);
            _curGreetingsId = _greetingsId;
        }
        if (!lines[1].Equals(_emptyIdLine))
        {
            tempLine = lines[1].Split(',');
            _raceAnnouncementIds = new int[tempLine.Length];
            for (int i = 0; i < tempLine.Length; i++)
            {
                _raceAnnouncementIds[i] = int.Parse(tempLine[i]);
            }
        }
        if (!lines[2].Equals(_emptyIdLine))
        {
            tempLine = lines[2].Split(',');
            _winAnnouncementIds = new int[tempLine.Length];
            for (int i = 0; i < tempLine.Length; i++)
            {
                _winAnnouncementIds[i] = int.Parse(tempLine[i]);
            }
        }
        if (!lines[3].Equals(_emptyIdLine))
        {
            tempLine = lines[3].Split(',');
            _startAnnouncementIds = new int[tempLine.Length];
            for (int i = 0; i < tempLine.Length; i++)
            {
                _startAnnouncementIds[i] = int.Parse(tempLine[i]);
            }
        }
        if (!lines[4].Equals(_emptyIdLine))
        {
            _raceResultCommentIds = new int[4][][];
            int idId = 0;
            tempLine = lines[4].Split(',');
            for (int r1 = 0; r1 < 4; r1++)
            {
                _raceResultCommentIds[r1] = new int[4][];
                for (int p = 0; p < 4; p++)
                {
                    _raceResultCommentIds[r1][p] = new int[2];
                    for (int v = 0; v < 2; v++)
                    {
                        _raceResultCommentIds[r1][p][v] = int.Parse(tempLine[idId]);
                        idId++;
                    }
                }
            }
        }
        if (!lines[5].Equals(_emptyIdLine))
        {
            _raceEditorRemarkId = int.Parse(lines[5]);
            // Only the editor, food and personal remarks go into the shuffled pool; the other
            // single ids are served by events or by fixed steps in GetCurrentDialog.
            tempMainIds.Add(_raceEditorRemarkId);
        }
        if (!lines[6].Equals(_emptyIdLine))
        {
            _foodRemarkId = int.Parse(lines[6]);
            tempMainIds.Add(_foodRemarkId);
        }
        if (!lines[7].Equals(_emptyIdLine))
        {
            _raceSabotageRemarkId = int.Parse(lines[7]);
        }
        if (!lines[8].Equals(_emptyIdLine))
        {
            _atePearsId = int.Parse(lines[8]);
        }
        if (!lines[9].Equals(_emptyIdLine))
        {
            tempLine = lines[9].Split(',');
            _personalIds = new int[tempLine.Length];
            for (int i = 0; i < tempLine.Length; i++)
            {
                _personalIds[i] = int.Parse(tempLine[i]);
                tempMainIds.Add(_personalIds[i]);
            }
        }
        if (!lines[10].Equals(_emptyIdLine))
        {
            tempLine = lines[10].Split(',');
            _silenceIds = new int[tempLine.Length];
            for (int i = 0; i < tempLine.Length; i++)
            {
                _silenceIds[i] = int.Parse(tempLine[i]);
            }
        }
        if (!lines[11].Equals(_emptyIdLine))
        {
            _promiseId = int.Parse(lines[11]);
            _curPromiseId = _promiseId;
        }
        if (!lines[12].Equals(_emptyIdLine))
        {
            _preFinalId = int.Parse(lines[12]);
            _curPreFinalId = _preFinalId;
        }
        if (!lines[13].Equals(_emptyIdLine))
        {
            _finalId = int.Parse(lines[13]);
        }
        if (!lines[14].Equals(_emptyIdLine))
        {
            tempLine = lines[14].Split(',');
            _raceStartRemarkIds = new int[tempLine.Length];
            for(int i = 0; i < tempLine.Length; i++)
            {
                _raceStartRemarkIds[i] = int.Parse(tempLine[i]);
            }
        }

        // Shuffles the pool by repeatedly drawing a random remaining index: with ids [7, 9, 12],
        // draws of index 2, then 0, then 1 push 12, 7, 9, so 9 is popped first.
        List<int> tempIds = new List<int>();
        for (int i = 0; i < tempMainIds.Count; i++)
        {
            tempIds.Add(i);
        }
        while (tempIds.Count > 0)
        {
            int randomNodeId = tempIds[Random.Range(0, tempIds.Count)];
            _curMainIds.Push(tempMainIds[randomNodeId]);
            // Remove deletes by value, which is correct here because each index appears in the
            // list once.
            tempIds.Remove(randomNodeId);
        }
    }

    public bool CheckPromised()
    {
        if (_curPromiseId < 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CheckFinal()
    {
        if (_curPreFinalId < 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The branch order sets what the player hears. For example, after a race with pending
    /// comments, two calls return the winner and loser comments, and only later calls reach the
    /// main stack. The promise is offered only before the race ends, and the pre-final and final
    /// dialogs only after it, all while CanPromise holds.
    /// </summary>
    public Dialog GetCurrentDialog(bool isRaceEnded = false)
    {
        int curId;
        if (_curGreetingsId >= 0)
        {
            curId = _curGreetingsId;
            _curGreetingsId = -1;
        }
        else if (_curRaceResultCommentIds.Count > 0)
        {
            curId = _curRaceResultCommentIds.Pop();
        }
        else if (_curMainIds.Count > 0)
        {
            curId = _curMainIds.Pop();
        }
        else if (!isRaceEnded && _canPromise && _curPromiseId >= 0)
        {
            curId = _curPromiseId;
            _curPromiseId = -1;
        }
        else if (_canPromise && isRaceEnded && _curPromiseId < 0 && _curPreFinalId >= 0)
        {
            curId = _curPreFinalId;
            _curPreFinalId = -1;
        }
        else if (_canPromise && isRaceEnded && _curPromiseId < 0 && _curPreFinalId < 0)
        {
            // The final cursor is never cleared, so this dialog repeats on every later call that
            // reaches this branch.
            curId = _finalId;
        }
        else
        {
            // Fallback when nothing else applies, for example when CanPromise was cleared or the
            // promise is used but the race has not ended.
            curId = _silenceIds[Random.Range(0, _silenceIds.Length)];
        }
        // The id is a position in the list, not the Dialog.id field.
        return _dialogs[curId];
    }

    public Dialog GetRaceAnnouncement(int id, string racerOneName, string racerTwoName)
    {
        string tempLine;
        DialogLine line;
        Dialog dialog = new Dialog(_dialogs[_raceAnnouncementIds[id]].id, new List<DialogLine>());
        for (int i = 0; i < _dialogs[_raceAnnouncementIds[id]].lines.Count; i++)
        {
            // Placeholders are replaced in a copy, so the stored dialog keeps its tags for later
            // calls.
            tempLine = _dialogs[_raceAnnouncementIds[id]].lines[i].text.Replace(_racerOneTag, racerOneName);
            tempLine = tempLine.Replace(_racerTwoTag, racerTwoName);
            line = _dialogs[_raceAnnouncementIds[id]].lines[i];
            dialog.lines.Add(new DialogLine(line.line_id, line.char_id, tempLine, line.look_at_id, line.reaction_id, line.animation_id));
        }
        return dialog;
    }

    /// <summary>
    /// Returns the stored instance with no name substitution, so any change a caller makes to it
    /// persists for later calls.
    /// </summary>
    public Dialog GetStartAnnouncement(int id)
    {
        return _dialogs[_startAnnouncementIds[id]];
    }

    public Dialog GetWinAnnouncement(int id, string racerOneName, string racerTwoName)
    {
        string tempLine;
        DialogLine line;
        Dialog dialog = new Dialog(_dialogs[_winAnnouncementIds[id]].id, new List<DialogLine>());
        for (int i = 0; i < _dialogs[_winAnnouncementIds[id]].lines.Count; i++)
        {
            tempLine = _dialogs[_winAnnouncementIds[id]].lines[i].text.Replace(_racerOneTag, racerOneName);
            tempLine = tempLine.Replace(_racerTwoTag, racerTwoName);
            line = _dialogs[_winAnnouncementIds[id]].lines[i];
            dialog.lines.Add(new DialogLine(line.line_id, line.char_id, tempLine, line.look_at_id, line.reaction_id, line.animation_id));
        }
        return dialog;
    }

    public Dialog GetStartRaceRemark(int raceId)
    {
        return _dialogs[_raceStartRemarkIds[raceId]];
    }

    /// <summary>
    /// Clearing first discards unread comments from an earlier race. The winner's comment is pushed
    /// last, so it is popped before the loser's.
    /// </summary>
    public void OnRaceEnd(int raceId, int winnerId, int loserId)
    {
        _curRaceResultCommentIds.Clear();
        _curRaceResultCommentIds.Push(_raceResultCommentIds[loserId][raceId][1]);
        _curRaceResultCommentIds.Push(_raceResultCommentIds[winnerId][raceId][0]);
    }

    /// <summary>
    /// Goes on top of the main stack, so it comes after the greeting and any race comments but
    /// before the remaining shuffled remarks.
    /// </summary>
    public void OnRaceSabotaged()
    {
        _curMainIds.Push(_raceSabotageRemarkId);
    }

    public void OnPearsEaten()
    {
        _curMainIds.Push(_atePearsId);
    }
}
