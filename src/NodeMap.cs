/*
 * Builds the level-selection grid for one map mode and decides whether each node is done, unlocked
 * or locked. The constructor fills m_nodes column by column through makeColumn, so m_nodes[x][y]
 * is row y of column x, and columns appear in the order of the calls. getNodeState reads won
 * levels from the global GameState through LevelNode.isWon. It unlocks a node when a won node in
 * the column directly before it grants enough access. restrictPos clamps coordinates into the grid
 * so they can be passed to getNode or getNodeState.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeMap {

    /// <summary>
    /// Only TUTORIALS, TUTORIALS_ADVANCED, PROGRAMMING, HACKING and SANDBOX get a branch in the
    /// constructor; EMERGENCY_MODE leaves m_nodes empty and m_name null.
    /// </summary>
    public enum NODE_MAP_MODE {
        TUTORIALS,
        TUTORIALS_ADVANCED,
        PROGRAMMING,
        HACKING,
        SANDBOX,
        EMERGENCY_MODE
    }

    /// <summary>
    /// Result of getNodeState; DONE takes precedence because it is checked first.
    /// </summary>
    public enum NODE_STATE {
        DONE,
        UNLOCKED,
        LOCKED
    }


    private string m_name;
    /// <summary>
    /// Outer list holds columns and inner lists hold rows; columns here have one or two rows, so
    /// row counts differ between columns.
    /// </summary>
    public List<List<LevelNode>> m_nodes = new List<List<LevelNode>>();

    /// <summary>
    /// Basic and advanced tutorials share one branch. The columns wrapped in if (m == TUTORIALS)
    /// are added only for the basic map, so the advanced map is a shorter subset and the same level
    /// sits at different column indices. For example, TUTORIAL_SAY_HELLO is column 3 in basic
    /// (after OUTPUT, INPUT_OUTPUT and ADD_THREE) but column 0 in advanced, where it is therefore
    /// unlocked from the start.
    /// </summary>
    public NodeMap(NODE_MAP_MODE m)  {

        if (m == NODE_MAP_MODE.TUTORIALS || m == NODE_MAP_MODE.TUTORIALS_ADVANCED) {
            m_name = "Tutorials ";

            if (m == NODE_MAP_MODE.TUTORIALS) {
                m_name += "basic";
            } else {
                m_name += "advanced";
            }

            // Every tutorial node needs access 1 and grants 1, so winning any node of a column
            // unlocks every node of the next column.
            List<LevelNode> nodes;

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, 1, 1));
                makeColumn(nodes);

                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT, 1, 1));
                makeColumn(nodes);

                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_ADD_THREE, 1, 1));
                makeColumn(nodes);
            }
                
            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_SAY_HELLO, 1, 1));
            makeColumn(nodes);

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_CONCAT_TWO_STRINGS, 1, 1));
                makeColumn(nodes);
            }

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_CONCAT_STRINGS, 1, 1));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_MULTI_SUM_NUMBERS, 1, 1));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_IF_ELSE, 1, 1));
            makeColumn(nodes);

            // Two-row column: winning either of these levels unlocks the next column.
            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_SIMPLE_LOOP, 1, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_IF_ELSE_ADVANCED, 1, 1));
            makeColumn(nodes);

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_LOOP, 1, 1));
                makeColumn(nodes);
            }

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_COUNTDOWN, 1, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_SUM_NUMBERS, 1, 1));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_NTH, 1, 1));
            makeColumn(nodes);

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS, 1, 1));
                makeColumn(nodes);
            }

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_ADD_NUMBERS_N, 1, 1));
            makeColumn(nodes);

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_SEARCH_COUNT, 1, 1));
                makeColumn(nodes);
            }

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_AVERAGE, 1, 1));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_RETURN_HIGHEST_LOWEST, 1, 1));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_LIST_SEARCH_REMOVE, 1, 1));
            makeColumn(nodes);

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_CREATE_BUFFER, 1, 1));
                makeColumn(nodes);

                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_PTR_BUFFER, 1, 1));
                makeColumn(nodes);
            }

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_INSERT_BUFFER, 1, 1));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_BUFFER_CLEAR_ONE, 1, 1));
            makeColumn(nodes);

            if (m == NODE_MAP_MODE.TUTORIALS) {
                nodes = new List<LevelNode>();
                nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_BUFFER_GET_TOKEN, 1, 1));
                makeColumn(nodes);
            }

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.TUTORIAL_BUFFER_GET_N_TOKEN, 1, 1));
            makeColumn(nodes);
            
        } else if (m == NODE_MAP_MODE.PROGRAMMING) {
            m_name = "Programming";

            List<LevelNode> nodes;

            // Here the access and grant values differ. IS_ODD grants 1 and RANDOM_NUM_LEVEL_GEN
            // grants 2, so only the latter unlocks RANDOM_EVEN_ODD_SUM (access 2) in the next
            // column.
            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_IS_ODD, 0, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_LEVEL_GEN, 0, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_RANDOM_NUM_LEVEL_GEN, 1, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_EVEN_ODD_SUM, 2, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            // Needs access 2, so of the previous column only a won RANDOM_EVEN_ODD_SUM (grants 2)
            // unlocks it; reaching it therefore takes RANDOM_NUM_LEVEL_GEN and then
            // RANDOM_EVEN_ODD_SUM.
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_EXPRESSION_REASSEMBLY, 2, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            // The previous column's only node grants 2, so winning it unlocks both the access-1
            // and the access-2 node here.
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_LIST_RETURN_HIGHEST_SEQUENCE, 1, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_SORT_NUMBERS, 2, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.PROGRAMMING_IS_PRIME, 1, 1));
            makeColumn(nodes);

        } else if (m == NODE_MAP_MODE.HACKING) {
            m_name = "Hacking";

            List<LevelNode> nodes;

            nodes = new List<LevelNode>();
            // Column 0 is unlocked regardless of its access values; the access-0 nodes in later
            // hacking columns unlock once any node of the previous column is won.
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_SIMPLE_EVAL, 0, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_TEST_THEN_EVAL, 0, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_RECV_RANDOM, 0, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_CHECKSUM, 0, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_DOUBLE_LAST, 0, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_PROC_BUF_AUTH, 0, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_CHOP_EXPLOIT, 0, 2));
            makeColumn(nodes);

            nodes = new List<LevelNode>();
            // NEGATIVE_BYTE_OFFSET needs access 2, which in the previous column only CHOP_EXPLOIT
            // grants; RANDOM_ACTOR needs 1, so either node there unlocks it.
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_RANDOM_ACTOR, 1, 1));
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.HACKING_NEGATIVE_BYTE_OFFSET, 2, 2));
            makeColumn(nodes);
        } else if (m == NODE_MAP_MODE.SANDBOX) {
            m_name = "Sandboxes";

            List<LevelNode> nodes;

            nodes = new List<LevelNode>();
            // Storage.loadGameState marks SANDBOX_EMPTY as won, so after a load this single node
            // shows as DONE.
            nodes.Add(new LevelNode(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY, 0, 1));
            makeColumn(nodes);
        }
    }

    /// <summary>
    /// Appends the list itself, not a copy, which is why the constructor creates a new list before
    /// each column.
    /// </summary>
    public void makeColumn(List<LevelNode> nodes) {
        m_nodes.Add(nodes);
    }

    /// <summary>
    /// x is the column and y the row; indices outside the grid make List throw
    /// ArgumentOutOfRangeException. Only the column directly before x is consulted, so winning
    /// nodes two columns back unlocks nothing here.
    /// </summary>
    public NODE_STATE getNodeState(int x, int y) {
        LevelNode node = m_nodes[x][y];

        if (node.isWon()) {
            return NODE_STATE.DONE;
        }

        if (x == 0) {
            return NODE_STATE.UNLOCKED;
        }

        List<LevelNode> prevNodes = m_nodes[x-1];

        // The scan order does not change the result; any single won node with a high enough grant
        // unlocks the node.
        for (int i = prevNodes.Count - 1; i >= 0; i--) {
            LevelNode prevNode = prevNodes[i];
            if (prevNode.isWon() && prevNode.m_grantsLevel >= node.m_accesLevel) {
                return NODE_STATE.UNLOCKED;
            }
        }

        return NODE_STATE.LOCKED;
    }

    public LevelNode getNode(int x, int y) {
        return m_nodes[x][y];
    }

    public string getName() {
        return m_name;
    }

    /// <summary>
    /// Clamps x to the range 0 to columns-1 first, then clamps y against the length of that clamped
    /// column. Moving from y=1 in a two-row column into a one-row column therefore gives y=0. With
    /// no columns (the EMERGENCY_MODE case) x ends at -1, and m_nodes[-1] throws.
    /// </summary>
    public void restrictPos(ref int x, ref int y) {
        if (x < 0) {
            x = 0;
        }
        if (y < 0) {
            y = 0;
        }
        if (x >= m_nodes.Count-1) {
            x = m_nodes.Count-1;
        }
        if (y >= m_nodes[x].Count-1) {
            y = m_nodes[x].Count-1;
        }
    }
}
