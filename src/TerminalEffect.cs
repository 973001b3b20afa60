/*
 * Turns its GameObject into a flat unit square drawn with a chosen shader, adding the mesh
 * components at start-up and setting two terminal colors on the material.
 */
using UnityEngine;

public class TerminalEffect : MonoBehaviour {

    public Shader m_shader;

    void Start() {
        gameObject.AddComponent<MeshFilter>();
        MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
        Mesh m = GetComponent<MeshFilter>().mesh;
        m.Clear();

        // Two triangles with unshared vertices cover the square from (0,0) to (1,1) in the XY
        // plane.
        m.vertices = new Vector3[] {
            new Vector3(0, 0, 0),   //0
            new Vector3(0, 1, 0),   //1
            new Vector3(1, 1, 0),   //2
            new Vector3(1, 1, 0),   //3
            new Vector3(1, 0, 0),   //4
            new Vector3(0, 0, 0)    //5
        };

        m.triangles = new int[] { 0, 1, 2, 3, 4, 5 };

        mr.material.shader = m_shader;
        // Color components above 1 are passed through unclamped.
        mr.material.SetColor(Shader.PropertyToID("_TermColor"), new Color(0.5f, 3, 0.5f));
        mr.material.SetColor(Shader.PropertyToID("_TermBoltColor"), new Color(0, 0, 10));
    }

    void Update() {

    }
}
