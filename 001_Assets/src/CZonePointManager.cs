/*
 * Builds trigger volumes for zone exits from a comma-separated text resource. Each line gives an
 * object index, a target start point, a target zone index, a shape word (CYLINDER or AABB), the
 * shape's numbers and a satisfaction type. Each line becomes a child of the scene object named
 * ZonePoints, with a trigger collider and a ZonePointCollisionHandler, and a record in
 * m_ZonePoints. Shapes are shrunk horizontally by the player collision radius.
 * testZonePointObjects maps a collided GameObject back to its record, and DestroyObjects destroys
 * the created objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Globalization;

class CZonePointManager
{
    private CGame m_game;
    private List<CZonePointObject> m_ZonePoints = new List<CZonePointObject>();

    public CZonePointManager(CGame game)
    {
        m_game = game;
    }

    public void loadZonePointObjects(string filename)
    {
        // Drops the last four characters (an extension such as ".txt"), because Resources.Load
        // takes paths without extensions. For example, "points.txt" becomes "points".
        TextAsset keyValues = (TextAsset)Resources.Load(filename.Substring(0, filename.Length - 4));
        // GameObject.Find only finds active objects by name, so ZonePoints must already be active
        // in the scene.
        GameObject zonePoints = GameObject.Find("ZonePoints");
        
        using (StringReader reader = new StringReader(keyValues.text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] fields = line.Split(',');
                
                int ZonePointObjectIndex = int.Parse(fields[0]);
                int targetStartPoint = int.Parse(fields[1]);
                int targetZoneIndex = int.Parse(fields[2]);
                // Lines whose shape word is neither CYLINDER nor AABB produce nothing.
                string collisionType = fields[3];

                if (collisionType.Equals("CYLINDER"))
                {
                    float characterRadius = CMD5_Model.PLAYER_COLLISION_RAD;
                    float x = float.Parse(fields[4], CultureInfo.InvariantCulture);
                    float y = float.Parse(fields[5], CultureInfo.InvariantCulture);
                    float z = float.Parse(fields[6], CultureInfo.InvariantCulture);
                    // Shrinks the radius by the player collision radius, then adds the shrunk
                    // radius to the height. For example, radius 2 and height 3 with a player
                    // radius of 0.5 give 1.5 and 4.5.
                    float radius = float.Parse(fields[7], CultureInfo.InvariantCulture) - characterRadius;
                    float height = float.Parse(fields[8], CultureInfo.InvariantCulture) + radius;
                    int satisfactionType = int.Parse(fields[9]);

                    GameObject zonePointObject = new GameObject();
                    zonePointObject.transform.parent = zonePoints.transform;
                    zonePointObject.name = "zone to " + m_game.m_controller.getZoneName(targetZoneIndex);
                    // The capsule keeps its default zero center, so x, y and z mark the capsule's
                    // center relative to ZonePoints.
                    zonePointObject.transform.localPosition = new Vector3(x, y, z);
                    
                    // The clamp comes after height was computed, so the height still uses the
                    // unclamped radius.
                    if (radius < 0f) radius = 0f;
                    CapsuleCollider capsuleCollider = zonePointObject.AddComponent<CapsuleCollider>();
                    capsuleCollider.radius = radius;
                    capsuleCollider.height = height;
                    // As a trigger, the collider reports overlaps instead of blocking movement.
                    capsuleCollider.isTrigger = true;
                    zonePointObject.AddComponent<ZonePointCollisionHandler>();

                    CZonePointObject zonePointObjectTemp = new CZonePointObject(zonePointObject,
                                                                                ZonePointObjectIndex,
                                                                                targetStartPoint,
                                                                                targetZoneIndex,
                                                                                satisfactionType);
                    m_ZonePoints.Add( zonePointObjectTemp );
                }
                else if (collisionType.Equals("AABB"))
                {
                    float characterRadius = CMD5_Model.PLAYER_COLLISION_RAD;
                    Vector3 vMin;
                    // The box is shrunk by the player radius on x and z only. For example, x from
                    // 0 to 10 with a radius of 0.5 becomes 0.5 to 9.5, giving a center of 5 and a
                    // size of 9.
                    vMin.x = float.Parse(fields[4], CultureInfo.InvariantCulture) + characterRadius;
                    vMin.y = float.Parse(fields[5], CultureInfo.InvariantCulture);
                    vMin.z = float.Parse(fields[6], CultureInfo.InvariantCulture) + characterRadius;
                    Vector3 vMax;
                    vMax.x = float.Parse(fields[7], CultureInfo.InvariantCulture) - characterRadius;
                    vMax.y = float.Parse(fields[8], CultureInfo.InvariantCulture);
                    vMax.z = float.Parse(fields[9], CultureInfo.InvariantCulture) - characterRadius;
                    Vector3 vCenter = (vMin + vMax) / 2f;
                    Vector3 vSize = vMax - vMin;
                    // For AABB lines the satisfaction type is field 10, while for CYLINDER lines
                    // it is field 9.
                    int satisfactionType = int.Parse(fields[10]);
                    
                    GameObject zonePointObject = new GameObject();
                    zonePointObject.transform.parent = zonePoints.transform;
                    zonePointObject.name = "zone to " + m_game.m_controller.getZoneName(targetZoneIndex);
                    // The box collider is centered on its transform, so the object is placed at
                    // the box center and the collider takes the min-to-max size.
                    zonePointObject.transform.localPosition = vCenter;

                    BoxCollider boxCollider = zonePointObject.AddComponent<BoxCollider>();
                    boxCollider.size = vSize;
                    boxCollider.isTrigger = true;                    
                    zonePointObject.AddComponent<ZonePointCollisionHandler>();
                    
                    CZonePointObject zonePointObjectTemp = new CZonePointObject(zonePointObject,
                                                                        ZonePointObjectIndex,
                                                                        targetStartPoint,
                                                                        targetZoneIndex,
                                                                        satisfactionType);
                    m_ZonePoints.Add( zonePointObjectTemp );
                }
            }
        }
    }

    internal CZonePointObject testZonePointObjects(GameObject gameObject)
    {
        // Compares object references, so only the exact collider object created here matches.
        // Returns null for anything else.
        for (int a = 0; a < m_ZonePoints.Count; a++)
        {
            if (gameObject == m_ZonePoints[a].m_collisionObject)
            {
                return m_ZonePoints[a];
            }
        }

        return null;
    }

    // release current zone resources
    internal void DestroyObjects()
    {
        // Destroys the collider objects.
        for (int a = 0; a < m_ZonePoints.Count; a++)
        {
            UnityEngine.Object.Destroy(m_ZonePoints[a].m_collisionObject);

        }
    }
}
