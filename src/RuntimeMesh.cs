/*
 * Owns a runtime Mesh and private material clones for one GameObject, reusing or adding its
 * MeshFilter and MeshRenderer. Init must run first, since the material methods write to
 * m_MeshRenderer. Each material passed in is cloned and renamed with a " (Runtime)" suffix, so
 * changes made through these properties touch only the clones. Free destroys the mesh, both
 * components and the clones, then clears the references so Init can run again.
 */
using UnityEngine;

public class RuntimeMesh
{
    private Mesh m_Mesh;
    private MeshRenderer m_MeshRenderer;
    private MeshFilter m_MeshFilter;
    private Material[] m_Materials;

    /// <summary>
    /// 获取mesh对象
    /// </summary>
    public Mesh mesh
    {
        get
        {
            return m_Mesh;
        }
    }
    /// <summary>
    /// 获取Material对象
    /// </summary>
    public Material material
    {
        get
        {
            // Null before Init, and null after Init without a material, since the array is then
            // empty.
            if (m_Materials == null || m_Materials.Length == 0) return null;
            return m_Materials[0];
        }
    }
    /// <summary>
    /// 获取Material对象数组
    /// </summary>
    public Material[] materials
    {
        get
        {
            return m_Materials;
        }
    }

    /// <summary>
    /// 获取MeshRenderer对象
    /// </summary>
    public MeshRenderer renderer
    {
        get { return this.m_MeshRenderer; }
    }

    /// <summary>
    /// 创建Mesh
    /// </summary>
    /// <param name="mat">材质</param>
    public void Init(GameObject go, Material mat)
    {
        // A second Init only logs a warning; Free must run before rebuilding.
        if (m_Mesh != null)
        {
            Debug.LogWarning("Mesh 已经存在，创建失败");
            return;
        }

        m_Mesh = new Mesh();
        this.m_Mesh.name = go.name + " Mesh";
        m_MeshFilter = go.GetComponent<MeshFilter>();
        if (m_MeshFilter == null)
        {
            m_MeshFilter = go.AddComponent<MeshFilter>();
        }
        // The filter now shows m_Mesh, so later edits to it appear without reassigning.
        m_MeshFilter.mesh = m_Mesh;

        if (mat != null)
        {
            m_Materials = new Material[1];
            m_Materials[0] = UnityEngine.Object.Instantiate<Material>(mat);
            m_Materials[0].name = mat.name + " (Runtime)";
        }
        else
        {
            m_Materials = new Material[0];
        }

        m_MeshRenderer = go.GetComponent<MeshRenderer>();
        if (m_MeshRenderer == null)
        {
            m_MeshRenderer = go.AddComponent<MeshRenderer>();
        }
        // The renderer's existing material is not a clone of this class, so it is only replaced.
        m_MeshRenderer.sharedMaterials = m_Materials;
    }

    /// <summary>
    /// 设置材质
    /// </summary>
    /// <param name="mat">材质</param>
    public void SetMaterial(Material mat)
    {
        // Earlier clones are destroyed first, so material references from earlier calls stop being
        // usable.
        if (m_Materials != null)
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    GameObject.Destroy(m_Materials[i]);
                }
            }
            m_Materials = null;
        }

        if (mat != null)
        {
            m_Materials = new Material[1];
            m_Materials[0] = UnityEngine.Object.Instantiate<Material>(mat);
            m_Materials[0].name = mat.name + " (Runtime)";
        }
        else
        {
            // A null mat leaves the renderer with no materials.
            m_Materials = new Material[0];
        }
        m_MeshRenderer.sharedMaterials = m_Materials;
    }

    /// <summary>
    /// 添加材质
    /// </summary>
    public Material AddMaterial(Material mat)
    {
        // Null input changes nothing.
        if (mat == null) return null;

        Material ret = null;
        if (m_Materials != null)
        {
            // Existing clones are kept and the array grows by one. With two materials, the new
            // clone sits at index 2 and is returned for editing.
            Material[] mats = new Material[m_Materials.Length + 1];
            for (int i = 0; i < m_Materials.Length; i++)
            {
                mats[i] = m_Materials[i];
            }
            mats[m_Materials.Length] = UnityEngine.Object.Instantiate<Material>(mat);
            mats[m_Materials.Length].name = mat.name + " (Runtime)";
            ret = mats[m_Materials.Length];
            m_Materials = mats;
        }
        else
        {
            m_Materials = new Material[1];
            m_Materials[0] = UnityEngine.Object.Instantiate<Material>(mat);
            m_Materials[0].name = mat.name + " (Runtime)";
            ret = m_Materials[0];
        }

        m_MeshRenderer.sharedMaterials = m_Materials;
        return ret;
    }

    public void SetMaterials(Material[] mats)
    {
        if (m_Materials != null)
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null)
                {
                    GameObject.Destroy(m_Materials[i]);
                }
            }
            m_Materials = null;
        }

        if (mats != null)
        {
            m_Materials = new Material[mats.Length];
            // Each entry is cloned in order, so renderer slot i matches mats[i].
            for (int i = 0; i < mats.Length; i++)
            {
                m_Materials[i] = UnityEngine.Object.Instantiate<Material>(mats[i]);
                m_Materials[i].name = mats[i].name + " (Runtime)";
            }
        }
        else
        {
            m_Materials = new Material[0];
        }
        m_MeshRenderer.sharedMaterials = m_Materials;
    }

    public void Free()
    {
        // The components go too, so the GameObject loses its MeshFilter and MeshRenderer even if
        // they existed before Init.
        GameObject.Destroy(m_Mesh);
        GameObject.Destroy(m_MeshRenderer);
        GameObject.Destroy(m_MeshFilter);
        if (m_Materials != null)
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                GameObject.Destroy(m_Materials[i]);
                m_Materials[i] = null;
            }
        }

        m_Mesh = null;
        m_MeshRenderer = null;
        m_MeshFilter = null;
        m_Materials = null;
    }
}
