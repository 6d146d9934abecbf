/*
 * Serializable containers shaped for JsonUtility, so the public field names must match the keys in
 * the dialog JSON.
 */
using System.Collections.Generic;

[System.Serializable]
public class DialogData
{
    public List<Dialog> dialogs;
}

[System.Serializable]
public class Dialog
{
    /// <summary>
    /// Copied into announcement copies, while lookups in CharacterDialogs use list positions
    /// instead of this id.
    /// </summary>
    public int id;
    public List<DialogLine> lines;

    public Dialog(int _id, List<DialogLine> _lines)
    {
        id = _id;
        lines = _lines;
    }
}

[System.Serializable]
public class DialogLine
{
    public int line_id;
    public int char_id;
    public string text;
    public int look_at_id;
    public int reaction_id;
    public int animation_id;

    public DialogLine(int _id, int _char_id, string _text, int _look_at_id, int _reaction_id, int _animation_id)
    {
        line_id = _id;
        char_id = _char_id;
        text = _text;
        look_at_id = _look_at_id;
        reaction_id = _reaction_id;
        animation_id = _animation_id;
    }
}
