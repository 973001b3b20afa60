/*
 * Holds source text with its compiled lines and a string-keyed table of functions in
 * m_entryPoints.
 */
using System.Collections.Generic;

    public class CompiledCode {

        public string source;
        public List<Line> lines = new List<Line>();
        public Dictionary<string,Function> m_entryPoints = new Dictionary<string, Function>();

        public CompiledCode(string s)  {
            source = s;
        }

    }
