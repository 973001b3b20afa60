/*
 * Draws a NodeMap as a text grid in a TextMeshPro object. Each inner list of m_nodes becomes one
 * column of "X" characters coloured by node state, and the node at the cursor is wrapped in a
 * white mark. The selected node's status, description and access levels follow when its level has
 * a description. The text is joined with newlines and set in monospace so that the columns line
 * up.
 */
using System.Collections.Generic;
using TMPro;
public static class NodeMapViewer
{
    public static void showMap(NodeMap m, TextMeshPro dest, int cursorX, int cursorY)
    {
        List<string> txt = new List<string>();
        txt.Add("Nodemap (TAB to swap, enter to select)\n" + "Viewing map: " + m.getName());
        LevelNode current = m.getNode(cursorX, cursorY);
        List<string> map = new List<string>();
        for (int i = 0; i < m.m_nodes.Count; i++)
        {
            int j;
            int last = 0;
            for (j = 0; j < m.m_nodes[i].Count; j++)
            {
                // A row first reached in column i starts with i spaces to fill the earlier
                // columns. Example: column 0 has 2 nodes and column 1 has 3, so row 2 starts as "
                // " and then gets its "X".
                if(j >= map.Count)
                {
                    map.Add(new string(' ', i));
                }
                string cursor = string.Empty;
                string cursorOff = string.Empty;
                if(i == cursorX && j == cursorY)
                {
                    cursor = RenderingUtils.getMarkTag(255, 255, 255);
                    cursorOff = RenderingUtils.getMarkTagOff();
                }
                map[j] += cursor + getColor(m, i, j) +
                   "X" + RenderingUtils.getColorTagOff() + cursorOff;
                last = j;
            }
            // Pads the rows below this column's last node with a space, so that later columns stay
            // aligned.
            j = last + 1;
            for (; j < map.Count; j++)
            {
                map[j] += " ";
            }
        }
        txt.AddRange(map);
        // The details appear only when the cursor is on a node whose level has a description.
        if(current != null && LevelLoader.DESCRIPTIONS.ContainsKey(current.m_level))
        {
            txt.Add(string.Empty);
            txt.Add("Use arrow keys to navigate task map");
            txt.Add("Press F1 at any time to open the manual");
            txt.Add(string.Empty);
            txt.Add("Status: " + RenderingUtils.nodeStateToString(m.getNodeState(cursorX, cursorY)));
            txt.Add("Description: " + LevelLoader.DESCRIPTIONS[current.m_level]);
            txt.Add("Required access level from previous column: " + current.m_accesLevel);
            txt.Add("Grants the following access level in the next column: " + current.m_grantsLevel);
        }
        dest.text = RenderingUtils.monospace(string.Join("\n",txt.ToArray()));
    }

    private static string getColor(NodeMap m, int x, int y)
    {
        NodeMap.NODE_STATE ns = m.getNodeState(x, y);
        return RenderingUtils.getColorForNode(ns);
    }
}
