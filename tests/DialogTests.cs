/*
 * Drives a DialogManager loaded through Init and reads its output back as "charId: text" strings.
 * Lines drains GetDialogLine until it returns false, and Next starts one character's dialog and
 * keeps only its first line. The checks cover the greeting for each character and the announcement
 * texts. They also cover the order of race events before main dialogs, the run from greeting
 * through mains and promise to filler and final, how one character's promise affects the others,
 * parsing of id strings, and the end-of-dialog signal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DialogTests
{
    private static DialogManager Loaded()
    {
        DialogManager dialogs = new DialogManager();
        dialogs.Init();
        return dialogs;
    }

    private static List<string> Lines(DialogManager dialogs)
    {
        // The ref variables keep their values between calls, so each string carries the speaker id
        // reported for that line.
        int charId = 0, lookAtId = 0, reactionId = 0, animationId = 0;
        string text = null;
        List<string> lines = new List<string>();
        while (dialogs.GetDialogLine(ref charId, ref lookAtId, ref reactionId, ref animationId, ref text))
        {
            lines.Add(charId + ": " + text);
        }
        return lines;
    }

    /// <summary>
    /// Only the first line is returned and isFinal is dropped, so character 1's two-line greeting
    /// is cut to its opening line.
    /// </summary>
    private static string Next(DialogManager dialogs, int charId, bool isRaceEnded = false)
    {
        bool isFinal = false;
        dialogs.StartDialog(charId, isRaceEnded, ref isFinal);
        return Lines(dialogs)[0];
    }

    [Fact]
    public void InitLoadsTheFiveCharactersDialogs()
    {
        DialogManager dialogs = Loaded();
        string[] names = { "Rowan Berry", "Elder Flower", "Sea Buckthorn", "Honey Ginger", "Dandelion" };
        for (int i = 0; i < names.Length; i++)
        {
            // Indices 0 to 4 follow the names in this order, and each character's first dialog is
            // its greeting.
            Assert.Equal(i + ": Hi! I'm " + names[i] + ".", Next(dialogs, i));
        }
    }

    [Fact]
    public void AnnouncementsNameTheRacers()
    {
        DialogManager dialogs = Loaded();
        dialogs.StartRaceAnnouncement(1, "Elder Flower", "Dandelion");
        // The race index is zero-based in the call and one-based in the text: 1 becomes "Race 2".
        // Announcements are spoken as character 0.
        Assert.Equal(new[] { "0: Race 2: Elder Flower against Dandelion!" }, Lines(dialogs));
        dialogs.StartWinAnnouncement(3, "Dandelion", "Honey Ginger");
        Assert.Equal(new[] { "0: Dandelion beats Honey Ginger in race 4!" }, Lines(dialogs));
        dialogs.StartRaceStartAnnouncement(0);
        Assert.Equal(new[] { "0: Race 1. Ready, steady, go!" }, Lines(dialogs));
        // Unlike the announcements, this remark is spoken by the character passed second, 3, about
        // race index 2.
        dialogs.StartRaceStartRemark(2, 3);
        Assert.Equal(new[] { "3: Race 3. I am ready." }, Lines(dialogs));
    }

    [Fact]
    public void RaceEventsComeBeforeTheRestOfTheMainDialogs()
    {
        DialogManager dialogs = Loaded();
        // Character 2's greeting is spent first so the next dialogs come from the later
        // categories.
        Next(dialogs, 2);
        dialogs.OnRaceEnded(0, 1, 2);
        dialogs.OnRaceSabotaged();
        // The events are raised with sabotage before pears, yet the replies below come as win,
        // loss, pears, then sabotage.
        dialogs.OnPearsEaten();
        Assert.Equal("2: What a win! That was a great race.", Next(dialogs, 2));
        Assert.Equal("2: I lost this time. The next race will be mine.", Next(dialogs, 2));
        Assert.Equal("2: You ate the pears? They were for the racers!", Next(dialogs, 2));
        Assert.Equal("2: Someone sabotaged the race! Who would do that?", Next(dialogs, 2));
    }

    [Fact]
    public void GreetingThenMainsThenPromiseThenSilenceAndAfterARaceTheFinal()
    {
        DialogManager dialogs = Loaded();
        Assert.Equal("4: Hi! I'm Dandelion.", Next(dialogs, 4));
        // Four more calls give four distinct main lines for character 4.
        HashSet<string> mains = new HashSet<string>(Enumerable.Range(0, 4).Select(i => Next(dialogs, 4)));
        Assert.Equal(4, mains.Count);
        Assert.Contains("4: I love open fields.", mains);
        Assert.Equal("4: If I win, I will tell you a secret. I promise.", Next(dialogs, 4));
        // Once the mains and the promise are spent, the character answers with one of two filler
        // lines.
        Assert.Contains(Next(dialogs, 4), new[] { "4: ...", "4: Hm." });

        // isFinal starts true to show that StartDialog writes false for the line before the final.
        bool isFinal = true;
        dialogs.StartDialog(4, true, ref isFinal);
        Assert.False(isFinal);
        Assert.Equal("4: The final race is next. Wish me luck.", Lines(dialogs)[0]);
        // The closing line and isFinal true repeat on every later call.
        for (int i = 0; i < 2; i++)
        {
            dialogs.StartDialog(4, true, ref isFinal);
            Assert.True(isFinal);
            Assert.Equal("4: The tournament is over. Thank you for watching.", Lines(dialogs)[0]);
        }
    }

    [Fact]
    public void ARacersPromiseTakesTheChanceFromTheOthers()
    {
        DialogManager dialogs = Loaded();
        // Six calls take character 1 past its greeting into later dialogs. Then character 3's
        // sixth dialog is filler, while character 0's sixth is still the promise.
        for (int i = 0; i < 6; i++) Next(dialogs, 1);
        for (int i = 0; i < 5; i++) Next(dialogs, 3);
        Assert.Contains(Next(dialogs, 3), new[] { "3: ...", "3: Hm." });
        for (int i = 0; i < 5; i++) Next(dialogs, 0);
        Assert.Equal("0: If I win, I will tell you a secret. I promise.", Next(dialogs, 0));
    }

    [Fact]
    public void ADashLineLeavesItsCategoryUnset()
    {
        List<Dialog> list = JsonUtility.FromJson<DialogData>(Resources.Load<TextAsset>("Dialogs/dandelion").text).dialogs;
        foreach (string newline in new[] { "\n", "\r\n" })
        {
            CharacterDialogs dialogs = new CharacterDialogs(list);
            // Builds ten "-" lines, then "8", then four "-", joined by "\n" and then by "\r\n", so
            // both line endings are checked.
            dialogs.InitIds(string.Join(newline, Enumerable.Repeat("-", 10).Append("8").Concat(Enumerable.Repeat("-", 4))));
            // With only the eleventh entry set, the current dialog is the "Hm." one and
            // CheckPromised reports true.
            Assert.Equal("Hm.", dialogs.GetCurrentDialog().lines[0].text);
            Assert.True(dialogs.CheckPromised());
        }
    }

    [Fact]
    public void TheLastLineEndsTheDialog()
    {
        DialogManager dialogs = Loaded();
        bool isFinal = false;
        dialogs.StartDialog(1, false, ref isFinal);
        int charId = 0, lookAtId = 0, reactionId = 0, animationId = 0;
        string text = null;
        Assert.True(dialogs.GetDialogLine(ref charId, ref lookAtId, ref reactionId, ref animationId, ref text));
        Assert.False(dialogs.CheckDialogEnd());
        Assert.True(dialogs.GetDialogLine(ref charId, ref lookAtId, ref reactionId, ref animationId, ref text));
        Assert.True(dialogs.CheckDialogEnd());
        // The second line of character 1's greeting is spoken by character 0 while looking at
        // character 1.
        Assert.Equal(0, dialogs.CurrentCharId);
        Assert.Equal(1, lookAtId);
        // After the last line the manager hands out nothing more.
        Assert.False(dialogs.GetDialogLine(ref charId, ref lookAtId, ref reactionId, ref animationId, ref text));
    }
}
