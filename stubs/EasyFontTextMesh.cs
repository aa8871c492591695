// Replacement (not the real asset) of the third-party text-mesh component the scripts use:
// it keeps the text set on it, for the host to show.
using UnityEngine;

public class EasyFontTextMesh : MonoBehaviour
{
    public string Text = "";
}
