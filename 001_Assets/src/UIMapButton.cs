using Assets.Engine.Enums;
using UnityEngine;

public class UIMapButton : MonoBehaviour {

    private int m_zoneId;
    private CUI_Map m_mapScreen;

    // Use this for initialization
    void Start () {
    
    }
    
    // Update is called once per frame
    void Update () {
    
    }

    internal void SetZoneId(int id) {
        m_zoneId = id;
    }

    internal void SetMapScreen(CUI_Map mapScreen) {
        m_mapScreen = mapScreen;
    }

    /// <summary>
    /// SetMapScreen and SetZoneId must both be called before a click; the zone opens with a zero
    /// offset.
    /// </summary>
    void OnClick(){ 
    
        m_mapScreen.ChangeMapToZoneId(m_zoneId,Vector2.zero);

    }
}
