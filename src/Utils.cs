/// <summary>
/// Imported by Mood and ParticleType; nothing in it is called.
/// </summary>
namespace My.Utils
{
}
