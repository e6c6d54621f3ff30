/*
 * Interface for icon owners that supply a background material and sprite atlases. It also receives
 * press, release, drag and click calls for each icon's GameObject.
 */
using UnityEngine;


public interface IIconProcessor
{
    Material BackgroundMaterial { get; }
	Texture2DAtlasManager GetAtlasForSprite ( string texName );
	

	void IconPressed(GameObject gameObject);
	void IconUp(GameObject gameObject);
	void IconDragged(GameObject gameObject);
	void IconDragged(GameObject gameObject, Vector2 dragAmount);
    void IconClicked(GameObject gameObject);
}
