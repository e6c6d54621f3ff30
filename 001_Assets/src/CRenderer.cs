using UnityEngine;


/// <summary>
/// Object placed in the quad tree
/// </summary>
class RenderChild
{
    /// <summary>
    /// Distance changes of 1 metre or less skip the whole fade test, so the visibility state can
    /// lag by up to that distance.
    /// </summary>
    const float DISTANCE_TEST_THRESHOLD = 1f; // Testing every frame is far too much.  Check every metre moved.

    GameObject m_gameObject;
    internal CRendererQuadTreeNode m_containerNode;
    internal CCircle m_boundingCircle;
    internal Vector2 m_minpos;
    internal Vector2 m_maxpos;
    internal Vector2 m_centrePoint;
    float m_size;
    float m_prevDistance = 0;
    float m_fadeRange;
    Vector3 m_boundsCentre;
    bool m_isEnabled = true;
    internal bool m_inList;
    float m_prevAlpha = 1;
    int m_renderQueue;
    Renderer m_renderer;
    internal bool m_isDetail = false;

    ShaderSpecification[] m_shaders;
    float[] m_alphaCutoffs;
    Material[] m_sharedMaterials;
    Material[] m_instancedMaterials;

    /// <summary>
    /// Constructor for RenderChild. Stores variables from the passed GameObject which are then used for dynamic distance checks
    /// </summary>
    /// <param name="shaderManager">ShaderManager to be used for rendering</param> 
    /// <param name="gameObj">GameObject set into this class</param>
    /// <param name="isDetail">Used to differenciate whether this object will fade with Detail range or Level of Detail range</param>
    /// <param name="fadeRange">Range used in distance checks against camera</param>
    public RenderChild(ShaderManager shaderManager, GameObject gameObj, bool isDetail, float fadeRange)
    {
        m_gameObject = gameObj;
        m_fadeRange = fadeRange;
        m_prevDistance = 0;
        m_isEnabled = true;
        m_prevAlpha = 1;
        m_renderer = gameObj.renderer;
        m_isDetail = isDetail;
        if (m_renderer != null)
        {
            if (m_renderer.sharedMaterial == null)
                throw (new System.Exception ("Material On Object " + gameObj.name + " is null. Sort it out, artists!"));

            m_renderQueue = m_renderer.sharedMaterial.renderQueue;

            m_boundsCentre = m_renderer.bounds.center;
            m_size = C3DMath.Magnitude2D (m_renderer.bounds.extents);
            m_centrePoint = new Vector2 (m_boundsCentre.x, m_boundsCentre.z);
            Vector2 boundsExtents = new Vector2 (m_renderer.bounds.extents.x, m_renderer.bounds.extents.z);
            m_minpos = m_centrePoint - boundsExtents;
            m_maxpos = m_centrePoint + boundsExtents;
            m_boundingCircle = new CCircle(m_centrePoint, m_size);

            // Replace shaders
            m_shaders = new ShaderSpecification[ m_renderer.sharedMaterials.Length ];
            m_sharedMaterials = m_renderer.sharedMaterials;
            // Reading renderer.materials makes per-object copies, which are used only while
            // fading. The shared materials are used whenever the object is fully opaque.
            m_instancedMaterials = m_renderer.materials;

            // Setting materials array is neccesary to force unity to recognise shaders as directly assigned rather than auto re-created in renderer.materials.
            m_renderer.sharedMaterials = m_sharedMaterials;

            m_alphaCutoffs = new float[m_renderer.sharedMaterials.Length];

            for (int i = 0; i < m_renderer.sharedMaterials.Length; ++i)
            {
                try
                {
                    m_shaders[i] = shaderManager.FindShader(m_sharedMaterials[i].shader);
                }
                catch (System.Exception)
                {
                    CUtilities.logDebugError("RenderChild Problem with :" + gameObj.name);
                }

                if (m_shaders[i] != null)
                {
                    // prepare transparency cutoff value
                    if (m_shaders[i].m_hasAlphaCutoff)
                    {
                        m_alphaCutoffs[i] = m_sharedMaterials[i].GetFloat("_Cutoff");
                    }//alpha cutoff

                    // if deferred override shader
                    if (CController.m_SelectedDeviceSpecification.m_use_deferred)
                    {
                        // This changes the shared material asset itself, so every object using
                        // that material gets the deferred shader.
                        m_sharedMaterials[i].shader = m_shaders[i].m_deferredShader;
                    }
                }//if
            }
        }
    }

    /// <summary>
    /// Hides the renderer once it has dropped out of the visible list, and only if it is still
    /// shown.
    /// </summary>
    public void testList()
    {
        if (!m_inList && m_isEnabled)
        {
            m_isEnabled = false;
            m_renderer.enabled = false;
        }
    }

    /// <summary>
    /// The distance is measured on the ground plane from the bounds centre and reduced by the
    /// object's radius, with a floor of 0. Below fadeStart the object is opaque, within the next
    /// m_fadeRange it fades, and beyond that it is hidden. Returns whether it is currently shown.
    /// </summary>
    public bool testDistance(Vector3 cameraPos)
    {
        if (m_renderer != null)
        {
            float distance = C3DMath.Magnitude2D(m_boundsCentre - cameraPos);
            if (Mathf.Abs(distance - m_prevDistance) > DISTANCE_TEST_THRESHOLD)
            {
                m_prevDistance = distance;

                float fadeStart = AtmosphericManager.buildingsFadeStart;
                if (m_isDetail) fadeStart = AtmosphericManager.detailFadeStart;
                float relativeDistance = distance - m_size;

                if (relativeDistance < 0) relativeDistance = 0;
                // Apply the fog test to decide whether or not to live in the same shader.
                if (relativeDistance < fadeStart)
                {
                    // Out
                    enable();
                    // switch back to opaque shader once
                    if (m_prevAlpha < 1.0f)
                    {
                        m_prevAlpha = 1.0f;
                        m_renderer.sharedMaterials = m_sharedMaterials;
                    }
                }
                else if (relativeDistance < fadeStart + m_fadeRange)
                {
                    // Fading swaps in the instanced materials every time this branch runs.
                    // m_prevAlpha below 1 marks that the shared set has to be restored once the
                    // object is close again.
                    m_renderer.sharedMaterials = m_instancedMaterials;
                    enable();
                    // For example, with a relative distance of 60, a fadeStart of 50 and a fade
                    // range of 20, alpha is 1 - 10/20 = 0.5.
                    float alpha = 1.0f - (((distance - m_size) - fadeStart) / m_fadeRange);

                    if (alpha != m_prevAlpha)
                    {
                        for (int i = 0; i < m_instancedMaterials.Length; ++i )
                        {
                            Color c = Color.white;
                            if (m_instancedMaterials[i].HasProperty("_Color"))
                            {
                                c = m_instancedMaterials[i].color;
                            }
                            c.a = alpha;
                            m_instancedMaterials[i].color = c;

                            if (m_shaders[i] != null)
                            {
                                //switch to transparent shader once only
                                if (m_prevAlpha >= 1.0f)
                                {
                                    if (CController.m_SelectedDeviceSpecification.m_use_deferred)
                                        m_instancedMaterials[i].shader = m_shaders[i].m_deferredShaderTransparent;
                                    else
                                        m_instancedMaterials[i].shader = m_shaders[i].m_shaderTransparent;


                                }

                                if (m_shaders[i].m_hasAlphaCutoff)
                                {
                                    // The cutoff grows as alpha falls. For example, a stored
                                    // cutoff of 0.5 at an alpha of 0.5 becomes 0.75.
                                    m_instancedMaterials[i].SetFloat("_Cutoff", 1f - (m_alphaCutoffs[i] * alpha));
                                }
                            }//if( m_shaders[i] != null )
                        }//for

                        m_prevAlpha = alpha;
                    }
                }
                else
                {
                    // Off
                    disable();
                }
            }
        }
        return m_isEnabled;
    }

    /// <summary>
    /// Shows the object only when the relative distance lies between minRange and maxRange, and
    /// never applies a partial fade. Any change in distance triggers the test, with no threshold.
    /// </summary>
    public void testDistanceLandscape(Vector3 cameraPos, float minRange, float maxRange)
    {
        if (m_renderer != null)
        {
            float distance = C3DMath.Magnitude2D(m_boundsCentre - cameraPos);
            if (distance != m_prevDistance)
            {
                m_prevDistance = distance;

                float relativeDistance = distance - m_size;
                if (relativeDistance < 0) relativeDistance = 0;

                // Apply the fog test to decide whether or not to live in the same shader.
                if (relativeDistance < minRange || relativeDistance > maxRange)
                {
                    disable();
                }
                else if (relativeDistance < maxRange)
                {
                    if (!m_isEnabled)
                    {
                        m_renderer.enabled = true;
                        m_isEnabled = true;
                    }
                    // swtich back to shader once
                    if (m_prevAlpha < 1.0f)
                    {
                        m_prevAlpha = 1.0f;
                        m_renderer.sharedMaterials = m_sharedMaterials;
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// It gets called after a change in zone (sometimes).
	/// It forces the next distance test to run and hides the child until then.
	/// </summary>
    internal void reset()
    {
        // A previous distance of 0 means almost any camera position passes the 1 metre threshold
        // on the next test.
        m_prevDistance = 0;
        disable();
    }

    /// <summary>
    /// The renderer must be non-null here. A child built without a renderer starts enabled, so
    /// calling this on it throws.
    /// </summary>
    internal void disable()
    {
        if (m_isEnabled)
        {
            m_renderer.enabled = false;
            m_isEnabled = false;
        }
    }

    internal void enable()
    {
        if (!m_isEnabled)
        {
            m_renderer.enabled = true;
            m_isEnabled = true;
        }
    }
};


/// <summary>
/// Node in the clipping/renderer quad tree.
/// </summary>
class CRendererQuadTreeNode
{
    Vector2 m_centre;
    float m_halfWidth;
    internal CCircle m_boundingCircle;

    internal CRendererQuadTreeNode[] pChild = new CRendererQuadTreeNode[4];
    internal System.Collections.Generic.List<RenderChild> pObjList = new System.Collections.Generic.List<RenderChild>();
    internal bool m_enabled = true;

    /// <summary>
    /// The bounding circle's radius is the node's half diagonal. For example, a half-width of 10
    /// gives about 14.14.
    /// </summary>
    internal CRendererQuadTreeNode(Vector2 centre, float halfWidth)
    {
        m_centre = centre;
        m_halfWidth = halfWidth;
        m_boundingCircle = new CCircle(centre, (float)(System.Math.Sqrt(2) * halfWidth));
    }

    /// <summary>
    /// An object stays in this node when it straddles the centre line on either axis. Otherwise it
    /// moves down into the quadrant that holds its centre, and child nodes are created on demand
    /// until the half-width is 1 or less.
    /// </summary>
    internal void insertObject(RenderChild pObject)
    {
        int childIndex = 0;
        bool doWant = false;

        // x calculations
        float dx = pObject.m_boundingCircle.m_centre.x - this.m_centre.x;
        // The centre's offset must be smaller than both the circle radius and the object's own
        // half-extent to count as straddling.
        float dxc = pObject.m_centrePoint.x - m_centre.x;

        if (System.Math.Abs(dx) < pObject.m_boundingCircle.m_radius && System.Math.Abs(dxc) < (pObject.m_centrePoint.x - pObject.m_minpos.x))
        {
            doWant = true;
        }
        else
        {
            // A centre exactly on the dividing line with no straddle goes to the low side of that
            // axis.
            if (dx > 0)
            {
                childIndex |= (int)eChildNodeX.HIGH;
            }

            // y calculations
            float dy = pObject.m_boundingCircle.m_centre.y - this.m_centre.y;
            float dyc = pObject.m_centrePoint.y - m_centre.y;

            if (System.Math.Abs(dy) < pObject.m_boundingCircle.m_radius && System.Math.Abs(dyc) < (pObject.m_centrePoint.y - pObject.m_minpos.y))
            {
                doWant = true;
            }
            else if (dy > 0)
            {
                childIndex |= (int)eChildNodeY.HIGH;
            }
        }

        // Create new node within the object and pass it object 'down'.
        // This goes on until the node half width is less than a sensible number (say 1)
        // OR until the object is 'wanted' in the current node.

        if (!doWant && m_halfWidth > 1)
        {
            if (pChild[childIndex] == null)
            {
                float newHalfWid, xpos, zpos;
                newHalfWid = m_halfWidth / 2;

                if ((childIndex & (int)eChildNodeX.HIGH) == 0)
                    xpos = -newHalfWid;
                else
                    xpos = newHalfWid;

                if ((childIndex & (int)eChildNodeY.HIGH) == 0)
                    zpos = -newHalfWid;
                else
                    zpos = newHalfWid;


                Vector2 newCentre = m_centre + new Vector2(xpos, zpos);
                pChild[childIndex] = new CRendererQuadTreeNode(newCentre, newHalfWid);
            }
            pChild[childIndex].insertObject(pObject);
        }
        else
        {
            //this is the lowest we've gone - add object to lowest node.
            pObject.m_containerNode = this; // assign its container node so we know which node to remove it from without travelling up the tree.
            pObjList.Add(pObject);
        }
    }

    internal void removeObject(RenderChild obj)
    {
        pObjList.Remove(obj);
    }

    /// <summary>
    /// Hides every object in this node and in all enabled nodes below it, and marks them disabled.
    /// Child nodes that are already disabled are skipped together with their contents.
    /// </summary>
    internal void disable()
    {
        // disable pObjects
        for (int i = 0; i < pObjList.Count; ++i )
        {
            pObjList[i].disable();
        }

        // do the same for all children
        for (int i = 0; i < 4; ++i)
        {
            if ((pChild[i] != null) && pChild[i].m_enabled)
                pChild[i].disable();
        }

        m_enabled = false;
    }
}
