// Stand-in for TextMeshPro's input validator base class.
namespace TMPro
{
    public abstract class TMP_InputValidator : UnityEngine.ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
