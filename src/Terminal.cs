/*
 * Runs an in-game code terminal as a per-frame state machine. Update checks the global hotkeys,
 * refits the two text meshes, calls the handler for the current TERMINAL_STATE (level map, code
 * editor, stepped run, save prompt or load list) and then refreshes the output pane. The editor
 * keeps the program as a list of lines plus a cursor row and column. formatSource turns that into
 * TextMeshPro rich text with line numbers, indentation, comment colouring and a highlight. Ctrl
 * commands compile the text into the level's user machine and either run it at once or switch to
 * CODE_RUN, where the level advances by key or timer. m_rendered caches what the input mesh last
 * showed, and resetting it to null forces a redraw.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;
using System.IO;


/// <summary>
/// A single-method contract that receives a Machine and an untyped value, so an implementer must
/// cope with whatever runtime type arrives as the object argument.
/// </summary>
public interface Assignable {
	void assign(Machine m, object value);
}


public class Terminal : MonoBehaviour
{
    /// <summary>
    /// Matches lines that open a block (if(, else, while(, for(, func name(, elsif(), allowing
    /// leading whitespace. formatSource indents the lines after a match by one more level.
    /// </summary>
    static readonly Regex m_indentRegex = new Regex("^[\\s\\n]*((if *\\()|(else)|(while *\\()|(for *\\()|(func *[a-zA-Z_][\\da-zA-Z_]* *\\()|(elsif *\\())");
    /// <summary>
    /// Matches block-closing keywords (endif/endIf, endwhile, endfor, endfunc) plus else and elsif.
    /// formatSource moves the matching line itself back one level. else and elsif match both
    /// regexes, so they sit at the outer level and their body is indented again.
    /// </summary>
    static readonly Regex m_unIndentRegex = new Regex("^[\\s\\n]*((end[iI]f)|(else)|(end[wW]hile)|(end[fF]or)|(end[fF]unc)|(elsif))");
    /// <summary>
    /// Captures everything from the first '$' to the end of the line as group 1, which
    /// m_commentColor wraps in a purple colour tag.
    /// </summary>
    static readonly Regex m_commentRegex = new Regex("(\\$.*)");

    /// <summary>
    /// White colour plus white mark tags, wrapped around the single character under a cursor or
    /// around a selected file name.
    /// </summary>
    static readonly string m_markOn = RenderingUtils.getColorTag(255,255,255) + RenderingUtils.getMarkTag(255,255,255);
    static readonly string m_markOff = RenderingUtils.getColorTagOff() + RenderingUtils.getMarkTagOff();

    static readonly string m_commentColor = RenderingUtils.getColorTag(170,0,170) + "$1" + RenderingUtils.getColorTagOff();
    
    TextMeshPro m_inMesh;    
    TextMeshPro m_outMesh;
   
    RectTransform m_inRect;
    RectTransform m_outRect;

    /// <summary>
    /// Selects which renderAndHandle method Update calls each frame. MAXSTATE has no branch there.
    /// </summary>
    enum TERMINAL_STATE {
        NODE_MAP,
        CODE,
        CODE_RUN,
        FILE_SAVE,
        FILE_LOAD,
        MAXSTATE
    };
    TERMINAL_STATE m_terminalState;

    /// <summary>
    /// DEFAULT shows the goal and the message log. IN_OUT shows the level's input, expected output
    /// and actual output, and is reachable only through handleTab when the level has expected
    /// output.
    /// </summary>
    enum OUTPUT_STATE {
        DEFAULT,
        IN_OUT
    };
    OUTPUT_STATE m_outputState;
    /// <summary>
    /// Set by anything that changes the log or the output view. updateOutput redraws the output
    /// mesh only while this is true and clears it every frame.
    /// </summary>
    bool m_updateOut;

    /// <summary>
    /// The -1 start values never equal a real screen size, so the first fitMeshes call always lays
    /// the panels out.
    /// </summary>
    float m_lastHeight = -1.0f;
    float m_lastWidth = -1.0f;
    float m_panelWidth = -1f;
    float m_panelHeight = -1f;
    float m_fontSize = 2.5f;
    
    /// <summary>
    /// One string per editor line. It starts with one empty line, and the editor indexes
    /// m_text[m_cursorRow] directly, so it relies on there being at least one line.
    /// </summary>
    List<string> m_text = new List<string> { string.Empty };
    /// <summary>
    /// Last source drawn into the input mesh. Handlers redraw when the new text differs from it,
    /// and null (set by setState and handleTab) forces the next draw.
    /// </summary>
    string m_rendered;

    List<string> m_output = new List<string>();

    /// <summary>
    /// Cursor position in m_text. The column may equal the line length, meaning the cursor sits
    /// after the last character.
    /// </summary>
    int m_cursorRow = 0;
    int m_cursorCol = 0; 

    /// <summary>
    /// Backspace repeat timer in seconds. It is set to -1 while backspace is up; values below -0.99
    /// mean a fresh press, which deletes immediately. Worked through in handleBackspace.
    /// </summary>
    double m_holdBackspace = 0.0;

    string m_fileName = "default";
    /// <summary>
    /// Cursor column within m_fileName on the save prompt.
    /// </summary>
    int m_fileNameCol = 0;

    /// <summary>
    /// Index into the list returned by Storage.getScriptsInFolder on the load screen.
    /// </summary>
    int m_selectedFile = 0;

    Level m_level;

    /// <summary>
    /// Index into m_level.m_machines. Index 0 is the editable program, and any other index shows
    /// that machine's source read-only.
    /// </summary>
    int m_currentMachine = 0;

    /// <summary>
    /// The five maps Tab cycles through on the node map screen, in this order.
    /// </summary>
    List<NodeMap> m_nodeMaps = new List<NodeMap>{
        new NodeMap(NodeMap.NODE_MAP_MODE.TUTORIALS),
        new NodeMap(NodeMap.NODE_MAP_MODE.TUTORIALS_ADVANCED),
        new NodeMap(NodeMap.NODE_MAP_MODE.PROGRAMMING),
        new NodeMap(NodeMap.NODE_MAP_MODE.HACKING),
        new NodeMap(NodeMap.NODE_MAP_MODE.SANDBOX),
    };
    int m_currentNodeMap = 0;
    int m_nodeMapCursorX = 0;
    int m_nodeMapCursorY = 0;

    /// <summary>
    /// m_running enables timed stepping in CODE_RUN. m_stepCounter accumulates frame time and a
    /// step fires once it exceeds m_stepTime (0.4 s).
    /// </summary>
    bool m_running = false;
    float m_stepTime = 0.4f;
    float m_stepCounter = 0.0f;

    // Use this for initialization
    void Start()
    {
        // Settings are loaded before anything else so m_fontSize is ready for the first fitMeshes
        // in Update. The empty sandbox level and its default.agr script give the terminal a level
        // to work on before one is picked from the node map.
        loadSettings();

        m_text = Storage.loadScript(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY, "default.agr");
        m_level = LevelLoader.load(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY);


        // The meshes and their rects are looked up by the scene object names "in" and "out". Every
        // later render writes to these two components.
        m_inMesh = GameObject.Find("in").GetComponent<TextMeshPro>();
        m_outMesh = GameObject.Find("out").GetComponent<TextMeshPro>();

        m_inRect = GameObject.Find("in").GetComponent<RectTransform>();
        m_outRect = GameObject.Find("out").GetComponent<RectTransform>();

        resetOut();

        Storage.loadGameState();
    }

    /// <summary>
    /// Storage.loadSettings fills the GameSettings singleton first, and only its font size is
    /// copied into this component.
    /// </summary>
    void loadSettings() {
        Storage.loadSettings();

        GameSettings s = GameSettings.Instance;

        m_fontSize = s.m_fontSize;
    }

    /// <summary>
    /// Copies the current font size back into GameSettings and persists it. Called on every F11/F12
    /// press.
    /// </summary>
    void saveSettings() {
        GameSettings s = GameSettings.Instance;

        s.m_fontSize = m_fontSize;

        Storage.saveSettings();
    }

    /// <summary>
    /// Restores the single-empty-line invariant and homes the cursor. It does not touch m_rendered;
    /// the editor notices the changed source and redraws on its own.
    /// </summary>
    private void resetIn() {
        m_text = new List<string> { string.Empty };
        m_cursorCol = m_cursorRow = 0;
    }

    private void clearOut()
    {
        m_output.Clear();
        m_updateOut = true;
    }

    /// <summary>
    /// Splits the message on newlines so each line is one log entry, then drops the oldest entries
    /// until at most 120 remain. For example, 119 stored lines plus a 3-line message leave 120
    /// after removing the 2 oldest.
    /// </summary>
    private void addToOut(string msg)
    {
        m_output.AddRange(msg.Split(new char[] { '\n' }));
        m_updateOut = true;
        while (m_output.Count > 120) {
            m_output.RemoveAt(0);
        }
    }

    private void setState(TERMINAL_STATE s) {
        m_terminalState = s;
        m_rendered = null;
    }

    /// <summary>
    /// Appends the lines as given, without splitting them or applying the 120-line cap that
    /// addToOut uses.
    /// </summary>
    private void addToOutRange(List<string> msgs)
    {
        m_output.AddRange(msgs);
        m_updateOut = true;
    }

    private void resetOut() {
        clearOut();
        addToOut("Output:");
    }

    /// <summary>
    /// Prints each variable of the user machine as "name - value", relying on the value's own
    /// string conversion.
    /// </summary>
    void dumpVars() {
        addToOut("Variables:");

        Dictionary<string, object> vars = m_level.m_userMachine.getVariables();

        foreach (string k in vars.Keys) {
            addToOut(k + " - " + vars[k]);
        }
    }

    /// <summary>
    /// col must lie between 0 and orig.Length. Substring throws outside that range.
    /// </summary>
    private string insertIntoStringOnCursor(string orig, string insert, int col) {

        return orig.Substring(0, col) + insert + orig.Substring(col);
    }

    /// <summary>
    /// Drops lines until the text, plus a margin of four line heights, fits the input rect. It
    /// estimates one line's height as the total preferred height divided by the line count. While
    /// the target line is in the upper half it removes from the bottom; otherwise it removes from
    /// the top and shifts the target index down. For example, with 40 lines, room for 20 and target
    /// 35, it trims from the top until the target reaches the middle, then alternates.
    /// </summary>
    private List<string> centerOnLine(int line, List<string> lines) {
        string linesOnce = string.Join("\n", lines.ToArray());
        int centerLine = line;

        float pv = m_inMesh.GetPreferredValues(linesOnce).y;
        float oneLine = pv / lines.Count;
        pv += 4 * oneLine;

        while (pv > m_inMesh.rectTransform.rect.height && lines.Count != 0) {
            pv -= oneLine;
            if (centerLine < lines.Count / 2) {
                lines.RemoveAt(lines.Count - 1);
            }
            else {
                centerLine--;
                lines.RemoveAt(0);
            }
        }
        return lines;        
    }
    
    /// <summary>
    /// Builds display text one line at a time. It first decides indentation from the raw line, then
    /// splices in the optional cursor, then adds the prefix and comment colouring. Finally it trims
    /// the result around the cursor row or the marked line.
    /// </summary>
    private string formatSource(string source, bool cursor = false, Line markLine = null) {
        List<string> lines = new List<string>(source.Split(new char[] { '\n' }));

        int indent = 0;
        for (int i = 0; i < lines.Count; i++) {
            // Both regexes test the raw line before any markup is spliced in. A cursor at column 0
            // would otherwise put tags before the keyword and defeat the leading-whitespace
            // anchor.
            bool doIndent = m_indentRegex.IsMatch(lines[i]);
            string openMark = string.Empty;
            string closeMark = string.Empty;
            if (m_unIndentRegex.IsMatch(lines[i])) {
                indent = Math.Max(indent - 1, 0);
            }
            // Wraps the character at the cursor in mark tags, or adds a marked "_" when the cursor
            // is past the end. For example, "abc" with column 1 becomes "a" + mark + "b" + unmark
            // + "c", and with column 3 it becomes "abc" + mark + "_" + unmark.
            if (cursor && i == m_cursorRow) {
                string pat = string.Empty;
                if (m_cursorCol > 0) {
                    pat += lines[i].Substring(0, m_cursorCol);
                }
                pat += m_markOn;
                if (m_cursorCol >= lines[i].Length) {
                    pat += "_";
                }
                else {
                    pat += lines[i].Substring(m_cursorCol, 1);
                }
                pat += m_markOff;
                if (m_cursorCol < lines[i].Length) {
                    pat += lines[i].Substring(m_cursorCol + 1, lines[i].Length - m_cursorCol - 1);
                }                
                lines[i] = pat;
            }
            // Shades the line whose number equals the machine's current line, which the run view
            // uses to show where execution is.
            if (markLine != null && markLine.m_line == i) {
                closeMark = RenderingUtils.getMarkTagOff();
                openMark = RenderingUtils.getMarkTag(127,127,127);
            }
            // Prefix: an indent-level tag, a green line number left-aligned in four columns (7
            // becomes "7   : "), then two spaces per indent level before the text. Comments are
            // recoloured after the cursor splice.
            lines[i] = RenderingUtils.getIndentLevelTag(indent, 0.3f) + "<color=green>" + string.Format("{0,-4}: ", i) + RenderingUtils.getColorTagOff() + new string(' ', indent * 2) + openMark + m_commentRegex.Replace(lines[i], m_commentColor) + closeMark + RenderingUtils.getColorTagOff();
            if (doIndent) {
                indent++;
            }
        }

        for (; indent > 0; indent--) {
            lines[lines.Count - 1] += "</color>";
        }

        // Cursor mode and mark mode both trim around their own line. The callers here use only one
        // of the two at a time.
        if (cursor)
        {
            lines = centerOnLine(m_cursorRow, lines);
        }
        if (markLine != null)
        {
            lines = centerOnLine(markLine.m_line, lines);
        }
        return string.Join("\n", lines.ToArray());
    }
    
    /// <summary>
    /// Both move one row, clamped to the text. The flag puts the column at the start (down) or the
    /// end (up); otherwise the old column is kept but clamped to the new line's length.
    /// </summary>
    private void cursorDown(bool start = false) {
        m_cursorRow = Math.Min(m_cursorRow + 1, m_text.Count - 1);
        if (start) {
            m_cursorCol = 0;
        }
        else {
            m_cursorCol = Math.Min(m_cursorCol, m_text[m_cursorRow].Length);
        }
    }
    private void cursorUp(bool end = false) {
        m_cursorRow = Math.Max(m_cursorRow - 1, 0);
        if (end) {
            m_cursorCol = m_text[m_cursorRow].Length;
        } else {
            m_cursorCol = Math.Min(m_cursorCol, m_text[m_cursorRow].Length);
        }
    }

    /// <summary>
    /// The level goal always heads the output pane, above the log lines.
    /// </summary>
    private string getOut() {
        return RenderingUtils.monospace("<color=green>Goal:\n  " + m_level.m_levelDescription + "</color>\n" + string.Join("\n", m_output.ToArray()));
    }

    /// <summary>
    /// In DEFAULT mode, pending terminal messages from every machine are pulled into the log each
    /// frame, and addToOut raises m_updateOut so they show in the same frame.
    /// </summary>
    private void updateOutput() {
        if (m_outputState == OUTPUT_STATE.DEFAULT)
        {
            foreach (Machine m in m_level.m_machines)
            {
                foreach (string s in m.getTerminalMessages())
                {
                    addToOut(m.getName() + ": " + s);
                }
            }
            if (m_updateOut)
            {
                // Removes the oldest log lines until the goal plus log, laid out at panel width,
                // fits the output rect with a 0.2 margin. This trims further than the 120-line cap
                // when the panel is small.
                while (m_outMesh.GetPreferredValues(getOut(), m_panelWidth, -1).y + 0.2 > m_outMesh.rectTransform.rect.height && m_output.Count != 0)
                {
                    m_output.RemoveAt(0);
                }
                m_outMesh.text = getOut();
            }
        }
        else if (m_updateOut) {
            // IN_OUT mode rebuilds the whole text from the level's lists each time it is flagged,
            // with each value shown through ToString.
            string s = "Will change every time the program is run.\nInput:\n";
            foreach (object o in m_level.m_originalInput) {
                s += o.ToString() + "\n";
            }
            s += "\nExpected output:\n";
            foreach (object o in m_level.m_expectedOutput)
            {
                s += o.ToString() + "\n";
            }
            s += "\nActual output:\n";
            foreach (object o in m_level.m_output)
            {
                s += o.ToString() + "\n";
            }
            m_outMesh.text = RenderingUtils.monospace(s);
        }
        m_updateOut = false;
    }
    /// <summary>
    /// Ctrl and Alt on either side count as the command modifier, so Alt+R does what Ctrl+R does.
    /// </summary>
    private bool modkeyDown() {
        return Input.GetKey(KeyCode.RightControl) ||
               Input.GetKey(KeyCode.LeftControl)  ||
               Input.GetKey(KeyCode.RightAlt)     ||
               Input.GetKey(KeyCode.LeftAlt);
    }
    /// <summary>
    /// Shared repeat logic for the save prompt. A fresh press (timer -1) deletes at once and sets
    /// the timer to -0.4. Frame time then adds up, and the next delete comes at 0.07, about 0.47 s
    /// after the press. Each later delete subtracts 0.07, so holding repeats about every 0.07 s.
    /// </summary>
    private string handleBackspace(string input, ref int col) {
        if (m_holdBackspace >= 0.07 || m_holdBackspace < -0.99) {
            if (col > 0) {
                input = input.Substring(0, col - 1) + input.Substring(col);
                col--;
            }
            m_holdBackspace = Math.Max(m_holdBackspace - 0.07, -0.4);
        }
        m_holdBackspace += Time.deltaTime;
        return input;
    }
    /// <summary>
    /// Inserts this frame's typed characters at the column after removing anything
    /// CompilerUtils.InputRegex matches, then moves the column past the inserted text.
    /// </summary>
    private string handleTextInput(string text, ref int col) {
        string inp = CompilerUtils.InputRegex.Replace(Input.inputString, string.Empty);
        text = insertIntoStringOnCursor(text, inp, col);
        col += inp.Length;
        return text;        
    }
    /// <summary>
    /// Uses key-down events, so each press moves one step. Left/Right change x and Up/Down change
    /// y; callers that pass one field for both make all four arrows move it.
    /// </summary>
    private void handleMovementInput(ref int x, ref int y, ref bool moved) {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            x--;
            moved = true;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            x++;
            moved = true;
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            y--;
            moved = true;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            y++;
            moved = true;
        }
    }

    /// <summary>
    /// Compiles the whole editor text and loads it into the user machine. On a CompilerException
    /// the message is logged and false is returned, so callers skip running.
    /// </summary>
    private bool insertCode() {
        try
        {
            m_level.m_userMachine.insertCode(Compiler.compile(string.Join("\n", m_text.ToArray())));
        }
        catch (CompilerException e)
        {
            addToOut("Compiler exception:");
            addToOut(e.m_msg);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Tab toggles the output view for levels with expected output. Otherwise it cycles
    /// m_currentMachine with wrap-around, which reaches the read-only views of other machines.
    /// </summary>
    private void handleTab() {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (m_level.m_expectedOutput != null)
            {
                if (m_outputState == OUTPUT_STATE.DEFAULT)
                    m_outputState = OUTPUT_STATE.IN_OUT;
                else
                    m_outputState = OUTPUT_STATE.DEFAULT;
                m_updateOut = true;
            }
            else
            {
                m_currentMachine = (m_currentMachine + 1) % m_level.m_machines.Count;
            }
            m_rendered = null;
        }
    }

    /// <summary>
    /// Relayout happens only when the screen size or the font size changes. Each panel is half the
    /// camera width. The input mesh is placed one panel width to the left of the output mesh, and
    /// both get the new font size.
    /// </summary>
    private void fitMeshes() {
        if (m_lastWidth != Screen.width || m_lastHeight != Screen.height || m_fontSize != m_inMesh.fontSize)
        {
            m_lastWidth = Screen.width;
            m_lastHeight = Screen.height;

            m_panelWidth = Camera.main.rect.width * Camera.main.orthographicSize * Camera.main.aspect;
            m_panelHeight = Camera.main.rect.height * Camera.main.orthographicSize;

            m_inRect.sizeDelta = m_outRect.sizeDelta = new Vector2(m_panelWidth, m_panelHeight * 2);

            m_inMesh.transform.localPosition = new Vector3(-m_panelWidth, m_panelHeight);
            m_outMesh.transform.localPosition = new Vector3(0, m_panelHeight);

            m_outMesh.fontSize = m_inMesh.fontSize = m_fontSize;            
        }
    }

    private bool isEnterDown() {
        return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
    }

    // Update is called once per frame
    void Update()
    {
        // Ctrl+Z toggles between the editor and the node map. Leaving the editor saves the current
        // text as default.agr for the current level, which the node map reloads when that level is
        // entered.
        if (modkeyDown() && Input.GetKeyDown(KeyCode.Z)) {
            if (m_terminalState == TERMINAL_STATE.CODE) {
                Storage.saveScript(m_level.m_level, "default.agr", m_text);
                setState(TERMINAL_STATE.NODE_MAP);
            }
            else if (m_terminalState == TERMINAL_STATE.NODE_MAP) {
                setState(TERMINAL_STATE.CODE);
            }
        }
        // F12 and F11 adjust the font by 0.1, with F11 stopping at 1. The change is saved at once
        // and picked up by fitMeshes on the same frame.
        if (Input.GetKeyDown(KeyCode.F12)) {
            m_fontSize += 0.1f;
            saveSettings();
        }
        if (Input.GetKeyDown(KeyCode.F11))
        {
            m_fontSize = Math.Max(1, m_fontSize - 0.1f);
            saveSettings();
        }

        fitMeshes();

        // Opens manual.pdf from the working directory. Any exception is logged rather than
        // propagated.
        if (Input.GetKeyDown(KeyCode.F1)) {
            try {
                Application.OpenURL(Environment.CurrentDirectory + "/manual.pdf");
            }
            catch (Exception e) {
                addToOut("Failed to open manual: " + e);
            }
        }

        // Only one handler runs per frame. A state changed inside a handler takes effect on the
        // next frame.
        if (m_terminalState == TERMINAL_STATE.NODE_MAP) {
            renderAndHandleNodeMap();
        }
        else if (m_terminalState == TERMINAL_STATE.CODE) {
            renderAndHandleTerminal();
        }
        else if (m_terminalState == TERMINAL_STATE.FILE_SAVE) {
            renderAndHandleSave();
        }
        else if (m_terminalState == TERMINAL_STATE.FILE_LOAD) {
            renderAndHandleLoad();
        }
        else if (m_terminalState == TERMINAL_STATE.CODE_RUN)
        {
            renderAndHandleCodeRun();
        }

        // Runs in every state, so machine messages and log changes reach the output pane even on
        // the node map.
        updateOutput();
    }

    /// <summary>
    /// Shows the running level's source with the current line highlighted and advances it by key
    /// (A) or timer while running. C or any exception returns to the editor.
    /// </summary>
    private void renderAndHandleCodeRun() {
        handleTab();

        if (Input.GetKeyDown(KeyCode.Space)) {
            m_running = !m_running;

            m_rendered = null;
        }
        if (Input.GetKeyDown(KeyCode.C))
        {
            setState(TERMINAL_STATE.CODE);
            return;
        }
        // m_rendered is cleared before stepping so the highlighted current line is redrawn after
        // the step.
        if (Input.GetKeyDown(KeyCode.A) || (m_running && m_stepCounter > m_stepTime)) {
            m_updateOut = true;
            m_rendered = null;
            try
            {
                // A true return from step ends the run, and the view goes back to the editor.
                if (m_level.step(false))
                {
                    setState(TERMINAL_STATE.CODE);
                    return;
                }
            }
            catch (MachineException e)
            {
                setState(TERMINAL_STATE.CODE);
                addToOut("Machine exception (on " + e.m_machine.getName() + "):");
                addToOut(e.m_msg);
                Line l = e.m_machine.getCurrentLine();
                if (l != null)
                {
                    addToOut("Line: " + l.m_line + " - " + l.m_source);
                }
                else {
                    addToOut("Error, could not retrieve line");
                }
                return;
            }
            catch (SystemException e)
            {
                setState(TERMINAL_STATE.CODE);
                addToOut("System exception:");
                addToOut(e.m_msg);
                return;
            }
            catch (Exception e)
            {
                setState(TERMINAL_STATE.CODE);
                addToOut("Critical exception (Make a screenshot!):");
                addToOut(e.ToString());
                return;
            }
        }
        // Redraws whenever the cached text differs from the viewed machine's source, including
        // right after m_rendered was nulled by a step or a Space toggle.
        if (m_rendered != m_level.m_machines[m_currentMachine].getCode().source)
        {
            m_rendered = m_level.m_machines[m_currentMachine].getCode().source;
            m_inMesh.text = RenderingUtils.monospace("C to stop, A to advance, space to pause/unpause\n" +
                "State: " + (!m_running ? "PAUSED" : "RUNNING") + "\n" +
                "RUN MODE source (TAB to swap machine, name: " + m_level.m_machines[m_currentMachine].getName() + "):\n" + formatSource(m_rendered, false, m_level.m_machines[m_currentMachine].getCurrentLine()));
        }
        // Subtracting m_stepTime instead of zeroing keeps the leftover time. With 0.4 s steps, a
        // counter of 0.43 steps and continues from 0.03 plus this frame's time.
        if (m_running)
        {
            if (m_stepCounter > m_stepTime)
            {
                m_stepCounter -= m_stepTime;
            }
            m_stepCounter += Time.deltaTime;
        }
    }

    /// <summary>
    /// File-name prompt: typed text and backspace edit m_fileName, Enter saves under name + ".agr",
    /// and Escape returns to the editor without saving.
    /// </summary>
    private void renderAndHandleSave() {
        bool moved = false;
        if (Input.anyKeyDown)
        {
            m_fileName = handleTextInput(m_fileName, ref m_fileNameCol);
        }

        // Releasing backspace sets the timer to -1, so the next press deletes immediately.
        if (Input.GetKey(KeyCode.Backspace))
        {
            m_fileName = handleBackspace(m_fileName, ref m_fileNameCol);

            if (m_fileName == null) m_fileName = string.Empty;
        }
        else {
            m_holdBackspace = -1.0;
        }
        /// Save
        if (isEnterDown())
        {
            string n = m_fileName + ".agr";
            addToOut("File saved as: " + n);
            Storage.saveScript(m_level.m_level, n, m_text);

            setState(TERMINAL_STATE.CODE);
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            setState(TERMINAL_STATE.CODE);
            return;
        }
       
        // m_fileNameCol is passed for both axes, so any arrow moves the column. It is then clamped
        // to the name length.
        handleMovementInput(ref m_fileNameCol, ref m_fileNameCol, ref moved);
        if (moved)
        {
            m_fileNameCol = Math.Max(0, Math.Min(m_fileNameCol, m_fileName.Length));
        }

        // The cursor is drawn over the name with the ".agr" suffix appended, so the suffix shows
        // but cannot be edited.
        string rendered = m_fileName + ".agr";

        string pat = string.Empty;
        if (m_fileNameCol > 0)
        {
            pat += rendered.Substring(0, m_fileNameCol);
        }
        pat += m_markOn;
        if (m_fileNameCol >= pat.Length)
        {
            pat += "_";
        }
        else
        {
            pat += rendered.Substring(m_fileNameCol, 1);
        }
        pat += m_markOff;
        if (m_fileNameCol < rendered.Length)
        {
            pat += rendered.Substring(m_fileNameCol + 1, rendered.Length - m_fileNameCol - 1);
        }
        m_inMesh.text = RenderingUtils.monospace(pat);
    }

    /// <summary>
    /// Lists the current level's saved scripts with the selected one highlighted. Enter loads it
    /// into the editor, and Escape returns.
    /// </summary>
    private void renderAndHandleLoad()
    {        
        bool moved = false;

        List<string> files = Storage.getScriptsInFolder(m_level.m_level);
        
        // With no saved scripts, the screen closes at once and logs why.
        if (files.Count == 0) {
            setState(TERMINAL_STATE.CODE);
            addToOut("No saved files found.");
            return;
        }
        if (isEnterDown())
        {
            string n = files[m_selectedFile];
            m_text = Storage.loadScript(m_level.m_level, n);
            addToOut("Loaded file: " + n);
            setState(TERMINAL_STATE.CODE);
            m_cursorCol = m_cursorRow = 0;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            setState(TERMINAL_STATE.CODE);
            return;
        }       

        // Any arrow changes the single selection index, which is then clamped to the list.
        handleMovementInput(ref m_selectedFile, ref m_selectedFile, ref moved);
        if (moved)
        {
            m_selectedFile = Math.Max(0, Math.Min(m_selectedFile, files.Count - 1));
        }

        // Rewrites only this frame's copy of the list entry to add the highlight tags before it is
        // displayed.
        files[m_selectedFile] = m_markOn + files[m_selectedFile] + m_markOff;

        m_inMesh.text = RenderingUtils.monospace(string.Join("\n", files.ToArray()));
    }

    /// <summary>
    /// Level-selection screen. Tab switches map, arrows move a cursor that the map keeps within
    /// bounds, and Enter opens a level whose node is DONE or UNLOCKED.
    /// </summary>
    private void renderAndHandleNodeMap() {
        bool moved = false;

        if (Input.GetKeyDown(KeyCode.Tab)) {
            m_currentNodeMap = (m_currentNodeMap + 1) % m_nodeMaps.Count;
            moved = true;
        }
        NodeMap nodeMap = m_nodeMaps[m_currentNodeMap];

        handleMovementInput(ref m_nodeMapCursorX, ref m_nodeMapCursorY, ref moved);
        if (moved) {
            nodeMap.restrictPos(ref m_nodeMapCursorX, ref m_nodeMapCursorY);
        }

        // Entering a level loads it, resets the editor, output view and machine index, and runs
        // setup when the level has a generator. Its saved default.agr then replaces the emptied
        // text.
        if (isEnterDown())
        {
            NodeMap.NODE_STATE state = nodeMap.getNodeState(m_nodeMapCursorX, m_nodeMapCursorY);
            if (state == NodeMap.NODE_STATE.DONE || state == NodeMap.NODE_STATE.UNLOCKED)
            {
                LevelNode node = nodeMap.m_nodes[m_nodeMapCursorX][m_nodeMapCursorY];
                m_level = LevelLoader.load(node.m_level);
                m_text.Clear();
                m_text.Add(string.Empty);
                m_outputState = OUTPUT_STATE.DEFAULT;

                m_cursorCol = m_cursorRow = 0;
                m_currentMachine = 0;

                if (m_level.m_levelGenerator != null) {
                    m_level.setup();
                }

                setState(TERMINAL_STATE.CODE);
                m_text = Storage.loadScript(m_level.m_level, "default.agr");
                resetOut();
                return;
            }
        }

        // With the modifier held, L resets the whole game state and U marks everything won.
        // Without it, the same keys remove or add only the node under the cursor.
        if (modkeyDown()) {
            if (Input.GetKeyDown(KeyCode.L)) {
                Storage.resetGameState();
            }
            if (Input.GetKeyDown(KeyCode.U)) {
                Storage.setAllWonGameState();
            }
        }
        else {
            if (Input.GetKeyDown(KeyCode.L))
            {
                GameState.Instance.removeFromWon(nodeMap.getNode(m_nodeMapCursorX, m_nodeMapCursorY).m_level);
            }
            if (Input.GetKeyDown(KeyCode.U))
            {
                GameState.Instance.addToWon(nodeMap.getNode(m_nodeMapCursorX, m_nodeMapCursorY).m_level);
            }
        }
        
        // NodeMapViewer writes the mesh text itself. Copying it into m_rendered keeps the cache in
        // step with what is shown.
        NodeMapViewer.showMap(nodeMap, m_inMesh, m_nodeMapCursorX, m_nodeMapCursorY);
        m_rendered = m_inMesh.text;
    }

    /// <summary>
    /// Editor frame: modifier commands first, then either a read-only view of another machine or
    /// text editing and cursor movement, then a redraw if anything changed.
    /// </summary>
    private void renderAndHandleTerminal() {        
        
        bool updateIn = false;
        bool updateOut = false;


        // Saved so a cursor move alone, with the text unchanged, still triggers a redraw.
        int oldCursorCol = m_cursorCol;
        int oldCursorRow = m_cursorRow;
        //render and handle new user input

        handleTab();

        if (modkeyDown())
        {
            // Ctrl+R compiles, resets the level and runs it to completion in one go. Machine,
            // system and other exceptions are logged without leaving the editor.
            if (Input.GetKeyDown(KeyCode.R))
            {
                updateIn = true;
                if (insertCode()) {
                    try
                    {
                        m_updateOut = true;
                        m_level.reset();
                        m_level.run(false);                        
                    }
                    catch (MachineException e)
                    {
                        addToOut("Machine exception (on " + e.m_machine.getName() + "):");
                        addToOut(e.m_msg);
                        Line l = e.m_machine.getCurrentLine();
                        if (l != null)
                        {
                            addToOut("Line: " + l.m_line + " - " + l.m_source);
                        }
                        else
                        {
                            addToOut("Error, could not retrieve line");
                        }
                    }
                    catch (SystemException e)
                    {
                        addToOut("System exception:");
                        addToOut(e.m_msg);
                    }
                    catch (Exception e)
                    {
                        addToOut("Critical exception (Make a screenshot!):");
                        addToOut(e.ToString());
                    }
                }
                updateOut = true;
            }

            // These switch screens and return at once. Their handlers reset the name column or
            // file selection on entry.
            if (Input.GetKeyDown(KeyCode.S))
            {
                updateIn = true;
                setState(TERMINAL_STATE.FILE_SAVE);
                m_fileNameCol = 0;
                return;
            }
            if (Input.GetKeyDown(KeyCode.L))
            {
                updateIn = true;

                setState(TERMINAL_STATE.FILE_LOAD);
                m_selectedFile = 0;
                return;
            }
            if (Input.GetKeyDown(KeyCode.O))
            {
                updateIn = true;
                resetOut();
            }
            // Ctrl+D clears the editor text, Ctrl+O clears the log, and Ctrl+M soft-resets the
            // user machine. Each sets updateIn so the letter pressed is not also typed.
            if (Input.GetKeyDown(KeyCode.D))
            {
                updateIn = true;
                resetIn();
            }
            if (Input.GetKeyDown(KeyCode.M))
            {
                updateIn = true;
                addToOut("Machine reset!");
                m_level.m_userMachine.softReset(false);
                updateOut = true;
            }
            // Ctrl+Space or Ctrl+Enter compiles and enters CODE_RUN: Space starts running on the
            // timer and Enter starts paused for stepping with A. The early return stops Enter from
            // also splitting the line.
            if (Input.GetKeyDown(KeyCode.Space) || isEnterDown())
            {
                updateIn = true;
                if (insertCode())
                {
                    setState(TERMINAL_STATE.CODE_RUN);
                    m_level.reset();
                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        m_running = true;
                        m_stepCounter = 0;
                    }
                    else {
                        m_running = false;
                        m_stepCounter = 0;
                    }                    
                    m_updateOut = true;
                    
                }
                return;
            }
            if (Input.GetKeyDown(KeyCode.C))
            {
                updateIn = true;
                GUIUtility.systemCopyBuffer = string.Join("\n", m_text.ToArray());
            }
            // Paste replaces the whole text with the clipboard split on newlines, and puts the
            // cursor at the top.
            if (Input.GetKeyDown(KeyCode.V))
            {
                updateIn = true;

                m_cursorCol = m_cursorRow = 0;
                m_text = new List<string>(GUIUtility.systemCopyBuffer.Split(new char[] { '\n' }));
            }
        }
        // Other machines' code is drawn with plain formatting and never edited here.
        if (m_currentMachine != 0)
        {
            if (m_rendered != m_level.m_machines[m_currentMachine].getCode().source)
            {
                m_rendered = m_level.m_machines[m_currentMachine].getCode().source;
                m_inMesh.text = RenderingUtils.monospace("READ ONLY Target source (TAB to swap machine, name: " + m_level.m_machines[m_currentMachine].getName() + "):\n" + formatSource(m_rendered));
            }
        }
        else {
            // updateIn is true after a modifier command this frame, which keeps that command's
            // letter out of the text.
            if (Input.anyKeyDown && !updateIn)
            {
                m_text[m_cursorRow] = handleTextInput(m_text[m_cursorRow], ref m_cursorCol);
            }
            
            
            // Splits the line at the cursor and moves to the start of the new line. For example,
            // "abcd" at column 2 becomes "ab" and "cd" with the cursor at row+1, column 0.
            if (isEnterDown())
            {
                string orig = m_text[m_cursorRow];
                m_text[m_cursorRow] = orig.Substring(0, m_cursorCol);
                m_text.Insert(m_cursorRow + 1, orig.Substring(m_cursorCol, orig.Length - m_cursorCol));

                m_cursorRow++;
                m_cursorCol = 0;
            }

            // Uses the same repeat timing as handleBackspace. At column 0 on a later row, the line
            // is joined onto the previous one and the cursor lands at the old end of that line.
            if (Input.GetKey(KeyCode.Backspace))
            {
                if (m_holdBackspace >= 0.07 || m_holdBackspace < -0.99)
                {
                    if (m_cursorCol > 0)
                    {
                        m_text[m_cursorRow] = m_text[m_cursorRow].Substring(0, m_cursorCol - 1) + m_text[m_cursorRow].Substring(m_cursorCol);
                        m_cursorCol--;
                    }
                    else if (m_cursorRow > 0)
                    {
                        string orig = m_text[m_cursorRow];
                        m_text.RemoveAt(m_cursorRow);
                        m_cursorRow--;
                        m_cursorCol = m_text[m_cursorRow].Length;
                        m_text[m_cursorRow] = m_text[m_cursorRow] + orig;
                    }

                    m_holdBackspace = Math.Max(m_holdBackspace - 0.07, -0.4);
                }
                m_holdBackspace += Time.deltaTime;
            }
            else
            {
                m_holdBackspace = -1;
            }

            // Left at column 0 wraps to the end of the previous line, and Right at the end wraps
            // to the start of the next. Up and Down keep the column clamped to the target line's
            // length.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                if (m_cursorCol == 0 && m_cursorRow > 0)
                {
                    cursorUp(true);
                }
                else
                {
                    m_cursorCol = Math.Max(m_cursorCol - 1, 0);
                }
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (m_cursorCol == m_text[m_cursorRow].Length && m_cursorRow < m_text.Count - 1)
                {
                    cursorDown(true);
                }
                else
                {
                    m_cursorCol = Math.Min(m_cursorCol + 1, m_text[m_cursorRow].Length);
                }
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                cursorUp(false);
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                cursorDown(false);
            }

            if (Input.GetKeyDown(KeyCode.Home))
            {
                m_cursorCol = 0;
            }
            if (Input.GetKeyDown(KeyCode.End))
            {
                m_cursorCol = m_text[m_cursorRow].Length;
            }

            string source = string.Join("\n", m_text.ToArray());

            // The local updateOut flag from Ctrl+R or Ctrl+M forces a redraw even when the text
            // and cursor are unchanged. The help line names Tab's action for this level.
            if (m_rendered != source || m_cursorCol != oldCursorCol || m_cursorRow != oldCursorRow || updateOut)
            {
                m_rendered = source;
                string addon = string.Empty;
                if (m_level.m_machines.Count > 1)
                {
                    addon = "TAB to view other machines, ";
                }
                else if (m_level.m_expectedOutput != null)
                {
                    addon = "TAB to view input/output examples, ";
                }
                m_inMesh.text = RenderingUtils.monospace("ctrl-space to run, ctrl+enter to go step by step\n" +
                    "cltr+z to return to node map, ctrl+r to fast run\n" +
                    "Your source (" + addon + "name: hacker):\n" + formatSource(source, true));
            }
        }
    }
}
