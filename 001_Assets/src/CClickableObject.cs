/*
 * Builds the scene objects for a pickup item from its template's 3DS config. It creates a root
 * named after the prop and spawn ID under the given parent, a copy of the prop prefab as the
 * visible geometry, and a child carrying a box collider on layer 11. The root is placed on
 * whatever surface a downward raycast finds at the spawn point, and may be tilted toward that
 * surface's normal. cycleColor pulses the grey tint of the visible renderers over time, and
 * destroyObjects removes the hierarchy through its root. When the config is absent or the prefab
 * cannot be found, no objects are created and a debug message is logged.
 */
using System;
using UnityEngine;
using Assets.Engine.Enums;

class CClickableObject : C3DEntity
{
    private GameObject m_rootObject;
    private GameObject m_collisionObject;
    private GameObject m_geometryObject;
    private BoxCollider m_boxCollider;
    public int m_itemSpawnID;
    public CItemTemplate m_itemTemplate;

    internal CClickableObject(GameObject parent, int spawnID, CItemTemplate itemTemplate, Vector3 location)
    {
        // Stored before loadClickable runs, because the root and collider object names include the
        // spawn ID.
        m_itemSpawnID = spawnID;

        if (itemTemplate.m_3dsConfig != null)
        {
            this.loadClickable(parent, itemTemplate.m_3dsConfig, location);
        }
        else
        {
            CUtilities.logDebug("clickable object " + itemTemplate.getName() + " not defined");
        }

        m_itemTemplate = itemTemplate;
        m_EntityType = C3DEntity.ENTITY_TYPE.ENTITY_3DS_PICKUP;
    }

    internal void destroyObjects()
    {
        UnityEngine.Object.DestroyObject(m_rootObject);
    }

    void loadClickable(GameObject parent, C3DSConfigs config, Vector3 location)
    {
        GameObject goRef = null;

        try
        {
            // Only the first mip entry's file is loaded, from the Props resource folder. A missing
            // asset makes Resources.Load return null, which is handled below. The cast throws if
            // the asset exists but is not a GameObject.
            goRef = (GameObject)Resources.Load("Props/" + config.m_mipConfigArray[0].m_strfilename);
        }
        catch (Exception)
        {
            CUtilities.logDebug("failed to load pickup object " + config.m_strfilename);
        }

        if (goRef != null)
        {
            // create root object
            m_rootObject = new GameObject(config.m_mipConfigArray[0].m_strfilename + " [" + m_itemSpawnID + "]");
            m_rootObject.transform.parent = parent.transform;

            // create geometry object
            m_geometryObject = (GameObject)GameObject.Instantiate(goRef, Vector3.zero, Quaternion.identity);
            m_geometryObject.transform.rotation = goRef.transform.rotation;
            m_geometryObject.transform.parent = m_rootObject.transform;

            // create collision geometry
            m_collisionObject = new GameObject("obj " + m_itemSpawnID);
            m_collisionObject.transform.parent = m_rootObject.transform;
            // The collider child has no children yet, so this only sets its own layer to 11.
            SetLayerRecursively(m_collisionObject, 11);
            m_boxCollider = m_collisionObject.AddComponent<BoxCollider>();
            // A y offset of half the box height (0.375 of 0.75) makes the box span 0 to 0.75 above
            // the root, so it rests on the floor point.
            m_boxCollider.center = new Vector3(0f, 0.375f, 0f);
            m_boxCollider.size = new Vector3(0.75f, 0.75f, 0.75f);
            
            // floor conformance
            RaycastHit rch;
            // The ray starts one unit above the spawn location and has no length limit. It
            // therefore lands on the first collider below that point, which can be a surface up to
            // one unit above the location.
            if (Physics.Raycast(location + Vector3.up, Vector3.down, out rch))
            {
                m_rootObject.transform.position = rch.point;
                // m_orientToFloor blends upright toward the surface normal. For example, 0.5
                // against a normal of (1,0,0) gives a lerped target of (0.5,0.5,0), which is a 45
                // degree tilt. Values of 0.05 or less leave the object upright.
                if (config.m_orientToFloor > 0.05f)
                {
                    m_rootObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.Lerp(Vector3.up, rch.normal, config.m_orientToFloor));
                }
            }
            else
            {
                m_rootObject.transform.position = location;
            }
        }
        else
        {
            CUtilities.logDebug("couldn't find item mesh " + config.m_mipConfigArray[0].m_strfilename);
        }
    }

    /// <summary>
    /// Depth-first walk that assigns the layer to obj and to every descendant. Null objects and
    /// children are skipped.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    internal void cycleColor(double time)
    {
        if (m_geometryObject != null)
        {
            UnityEngine.Renderer[] rendererArray = m_geometryObject.GetComponentsInChildren<UnityEngine.Renderer>();

            // This is a sawtooth with a period of 2 time units running from -1 to 1, so its
            // absolute value is a triangle wave. color then ranges from 0.6 to 1.0. For example,
            // time 0.5 gives 0.25 after halving, a phase of -0.5 and a color of 0.8.
            var phase = (float)((time / 2) - System.Math.Truncate(time / 2)) * 2f - 1f;
            var color = System.Math.Abs(phase) / 2.5f + .6f;

            for (int n = 0; n < rendererArray.Length; n++)
            {
                // Renderers that no camera currently sees keep their old tint. Renderer.material
                // gives each renderer its own material instance, so the shared material is not
                // recolored.
                if (!rendererArray[n].isVisible) continue;

                rendererArray[n].material.color = new Color((float)color, (float)color, (float)color);
            }
        }
    }

}
