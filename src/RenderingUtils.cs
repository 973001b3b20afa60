/*
 * Builds rich-text tag strings for the game's text: monospace spacing, color and highlight tags
 * from RGB values, and tinted color tags per indent level. Color and mark tags get their hex value
 * from toHex. nodeStateToString combines getColorForNode's opening tag with a state label and a
 * closing color tag.
 */
using UnityEngine;

/// <summary>
/// Functions that help render the game
/// </summary>
public static class RenderingUtils {
    private static Color32 m_baseFontColor = new Color32(255, 255, 255, 255);
    /// <summary>
    /// Palette cycled by getIndentLevelTag; each entry is blended with m_baseFontColor rather than
    /// used directly.
    /// </summary>
    private static Color32[] m_fontColors = new Color32[] {
        new Color32(255, 255, 255, 255),
        new Color32(255, 0, 0, 255), 
        new Color32(0, 255, 0, 255), 
        new Color32(0, 0, 255, 255), 
        new Color32(255, 0, 255, 255), 
        new Color32(0, 255, 255, 255), 
        new Color32(255, 255, 0, 255) 
    };

    /// <summary>
    /// Returns the input string wrapped in RichText tags to provide a monospace text format.
    /// </summary>
    /// <param name="input">The string to make monospaced.</param>
    /// <returns>A RichText formatted string.</returns>
    public static string monospace(string input) {
        return "<mspace=1.2em>" + input + "</mspace>";
    }
    /// <summary>
    /// Picks an entry by colorNum modulo the 7-entry palette and mixes it linearly with the base
    /// color, colorFactor being the palette's share. The int cast truncates: colorNum 1 (red) at
    /// 0.3 gives r = 255, g = b = 178.5 → 178, so &lt;color=#FFB2B2&gt;.
    /// </summary>
    public static string getIndentLevelTag(int colorNum, float colorFactor = 0.3f) {
	double otherFactor = 1.0f - colorFactor;
	Color32 newColor = m_fontColors[(colorNum % m_fontColors.Length)];
	return "<color=" + toHex((int)(m_baseFontColor.r * otherFactor + newColor.r * colorFactor),
				 (int)(m_baseFontColor.g * otherFactor + newColor.g * colorFactor),
				 (int)(m_baseFontColor.b * otherFactor + newColor.b * colorFactor)) + ">";
    }
    /// <summary>
    /// Converts RGB numbers [0, 255] to its Hex equivalent.
    /// </summary>
    /// <param name="r">Red [0, 255]</param>
    /// <param name="g">Green [0, 255]</param>
    /// <param name="b">Blue [0, 255]</param>
    /// <returns>String representing the Hex number.</returns>
    public static string toHex(int r, int g, int b) {
        // X2 writes each channel as at least two uppercase hex digits, so (0, 255, 0) gives
        // #00FF00.
        return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
    }
    public static string getColorTag(int r, int g, int b)
    {
        return "<color=" + toHex(r, g, b) + ">";
    }
    public static string getColorTagOff()
    {
        return "</color>";
    }
    public static string getMarkTag(int r, int g, int b) 
    {
        // The fixed 6b after the RGB digits makes an eight-digit #RRGGBBAA value, so every
        // highlight shares one alpha.
        return "<mark=" + toHex(r, g, b) + "6b>";
    }
    public static string getMarkTagOff()
    {
        return "</mark>";
    }

    /// <summary>
    /// getColorForNode runs before the switch and throws for any other state, so every returned
    /// label is wrapped in its state's color.
    /// </summary>
    public static string nodeStateToString(NodeMap.NODE_STATE s) {
        string output = getColorForNode(s);
        switch (s) {
            case NodeMap.NODE_STATE.DONE:
                output += "Done";
                break;

            case NodeMap.NODE_STATE.UNLOCKED:
                output += "Unlocked";
                break;

            case NodeMap.NODE_STATE.LOCKED:
                output += "Locked";
                break;

            default:
                break;
        }
        output += "</color>";
        return output;
    }

    public static string getColorForNode(NodeMap.NODE_STATE state) {
        switch (state) {
            case NodeMap.NODE_STATE.DONE:
                return RenderingUtils.getColorTag(0, 255, 0);

            case NodeMap.NODE_STATE.UNLOCKED:
                return RenderingUtils.getColorTag(255, 255, 255);

            case NodeMap.NODE_STATE.LOCKED:
                return RenderingUtils.getColorTag(255, 0, 0);

            default:
                throw new System.Exception("No NODE_STATE given.");
        }
    }
}
