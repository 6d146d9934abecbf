using UnityEngine;

public interface IUsable
{
    void Use();
    /// <summary>
    /// A call with no argument binds to Use() above, so this default is not applied there.
    /// </summary>
    void Use(Transform joint = null); // sometimes the item needs the hand pos.

}
