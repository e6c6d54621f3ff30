/*
 * Owns the tutorial images and prefabs placed on one UI page. AddImage finds a parent under the
 * page by name and builds a UITexture child sized and offset from a TutorialPositionInfo. It wraps
 * that texture in a TutorialUIElement, together with a movement looked up from the movement
 * manager. RemoveImage starts an element's fade-out, and Update advances every element each frame
 * and drops those that have finished closing. Prefabs are loaded from Resources, initialised with
 * the page transform, and told to remove themselves by message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Main.Tutorial
{
	public class TutorialUIElementHolder
	{
		TutorialUIMovementManager m_movementManager = new TutorialUIMovementManager();
				
		private GameObject m_pageObject = null;
		
		
		internal TutorialUIElementHolder(GameObject pageObject)
		{
			m_pageObject = pageObject;
		}
		
		private List<TutorialUIElement> m_elementList = new List<TutorialUIElement>();
		
		internal TutorialUIMovementManager MovementManager
		{
			get
			{
				return m_movementManager;
			}
		}
		
		internal GameObject AddPrefab(string message, List<float> actionParams)
		{
			// The first ';'-separated entry is the Resources path. The whole array, path included,
			// goes to the prefab's Init.
			string[] messages = message.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
			
			try
			{
				GameObject obj = Resources.Load<GameObject>(messages[0]);
				GameObject newObj = (GameObject)UnityEngine.Object.Instantiate(obj);
				TutorialPrefab prefab = newObj.GetComponent<TutorialPrefab>();
				prefab.Init(messages, actionParams, m_pageObject.transform);
				
				return newObj;
			}
			catch(System.Exception exc)
			{
				Debug.Log(exc.Message);
				Debug.LogError("Error loading tutorial prefab: "+message);
			}
			
			return null;
		}
		
		internal void RemovePrefab(GameObject element)
		{
			// Sends Remove to the object and all its children. TutorialPrefabMobHighlight handles
			// it by starting its fade-out rather than destroying itself at once.
			element.BroadcastMessage("Remove");
		}
		
		internal void AddImage(string imagePath, 
			float width, float height, 
			TutorialPositionInfo positionInfo, 
			CController controller,
			int movementID)
		{
			GameObject parentObject = null;
			if(m_pageObject != null)
			{
				// The search runs below the page first and falls back to the page itself if the
				// page's own name matches. With no page or no match, the second overload receives
				// null and adds nothing.
				parentObject = CUtilities.RecursiveFind(m_pageObject, positionInfo.ParentSearchName);
				if(parentObject == null)
				{
					if(m_pageObject.name == positionInfo.ParentSearchName)
					{
						parentObject = m_pageObject;
					}
				}
			}

			TutorialUIMovement movement = null;
			movement = m_movementManager.GetMovementForID(movementID);
			
			AddImage(imagePath, width, height, positionInfo,
				controller, parentObject, movement);
		}
		
		internal void AddImage(string imagePath, 
					  float width,
					  float height, 
					  TutorialPositionInfo positionInfo,
					  CController controller,
					  GameObject parentObject,
						TutorialUIMovement movement)
		{			
			// Without a parent or position info no image is created, and nothing is reported to
			// the caller.
			if(parentObject != null && positionInfo != null)
			{
				UIWidget widget = null;
				if(positionInfo.ParentIsWidget)
				{
					widget = parentObject.GetComponent<UIWidget>();
				}
				
				float nguiScaleFactor = 1.0f;
				
				Vector3 offset = positionInfo.Offset;
				
				GameObject parentGameObject = parentObject;
				
				// create the game object
				GameObject newObject = new GameObject("helpobj");
				newObject.layer = parentGameObject.layer;
				newObject.transform.parent = parentGameObject.transform;
				newObject.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
				
				// create the texture object
				UITexture sprite = newObject.AddComponent<UITexture>();
				// The texture's natural size sets the widget size; the requested width and height
				// are reached through localScale instead.
				sprite.shader = Shader.Find("Unlit/Transparent Colored");
				sprite.mainTexture = CController.LoadTextureForFilename(imagePath);
				sprite.width = sprite.mainTexture.width;
				sprite.height = sprite.mainTexture.height;
				
				int imageWidth = sprite.width;
				int imageHeight = sprite.height;
				
				sprite.pivot = positionInfo.ImagePivot;
	
				// The texture starts invisible so that the element's opening transition fades it
				// in.
				sprite.alpha = 0.0f;
				
				if(widget != null)
				{
					Vector3 parentOffset = GetParentWidgetOffsetForPivot(widget, positionInfo.ParentPivot);
					offset += parentOffset;
				}
				
				// z is restored from the position info and used as the draw depth rather than as a
				// position; the object's local z is always 0.
				offset.z = positionInfo.Offset.z;
				
				// For example, a 256x128 texture requested at 128x128 gets a scale of (0.5, 1, 1).
				newObject.transform.localScale = new Vector3(nguiScaleFactor * width / imageWidth, nguiScaleFactor * height / imageHeight, 1.0f);
				newObject.transform.localPosition = new Vector3(offset.x, (offset.y), 0.0f);
				sprite.depth = (int)offset.z;
				
				TutorialUIElement element = new TutorialUIElement(imagePath, sprite, positionInfo, parentGameObject, controller.SystemcurrentTimeSeconds(), movement);
				m_elementList.Add(element);
			}
		}
		
		/// <summary>
		/// Converts an offset measured from the parent's own pivot into one measured from the
		/// requested pivot point on the parent. It steps back to the parent's centre and then out
		/// to the new point. For example, a 200x100 parent with a TopLeft pivot and a Center target
		/// gives (100, -50, 0). Widths and heights are halved with integer division.
		/// </summary>
		internal Vector3 GetParentWidgetOffsetForPivot(UIWidget parentWidget, UIWidget.Pivot newPivot)
		{
			Vector3 offset = new Vector3(0.0f, 0.0f,0.0f);

			UIWidget.Pivot oldPivot = parentWidget.pivot;
			
			//back out the old pivot first
			switch(oldPivot)
			{
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Top:
				break;
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.TopLeft:
				offset.x += parentWidget.width/2;
				break;
			case UIWidget.Pivot.BottomRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.TopRight:
				offset.x -= parentWidget.width/2;
				break;
			default:
				break;
			}
			
			switch(oldPivot)
			{
					
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.BottomRight:
				offset.y += parentWidget.height/2;
				break;
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Right:
				break;
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopRight:
				offset.y -= parentWidget.height/2;
				break;
			default:
				break;
			}
			
			//now apply the new pivot correction
			switch(newPivot)
			{
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Top:
				break;
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.TopLeft:
				offset.x -= parentWidget.width/2;
				break;
			case UIWidget.Pivot.BottomRight:
			case UIWidget.Pivot.Right:
			case UIWidget.Pivot.TopRight:
				offset.x += parentWidget.width/2;
				break;
			default:
				break;
			}
			
			switch(newPivot)
			{
					
			case UIWidget.Pivot.BottomLeft:
			case UIWidget.Pivot.Bottom:
			case UIWidget.Pivot.BottomRight:
				offset.y -= parentWidget.height/2;
				break;
			case UIWidget.Pivot.Left:
			case UIWidget.Pivot.Center:
			case UIWidget.Pivot.Right:
				break;
			case UIWidget.Pivot.TopLeft:
			case UIWidget.Pivot.Top:
			case UIWidget.Pivot.TopRight:
				offset.y += parentWidget.height/2;
				break;
			default:
				break;
			}
			
			
			return offset;
		}
		
		internal bool RemoveImage(string imagePath,
						   TutorialPositionInfo positionInfo,
						   CController controller)
		{
			bool success = false;
			
			for(int i = 0; i < m_elementList.Count && !success; i++)
			{
				TutorialUIElement element = m_elementList[i];
				// Only elements not yet closing are candidates, and only the first one matching
				// both PositionInfo and path is closed. The method returns false if none matches.
				if(element.TransitionStage < HelpInfo.HelpInfoStage.Closing)
				{
					if(element.PositionInfo == positionInfo && element.ImagePath == imagePath)
					{
						element.Close(controller.SystemcurrentTimeSeconds());
						success = true;
					}
				}
			}
			
			return success;
		}
		
		
		
		internal void Update(double currentTime, CController controller)
		{
			
			// Iterates backwards so that removing the current element does not skip the next one.
			// An element is removed once its stage is past Closing, after Destroy releases any
			// texture it still holds.
			for(int i = m_elementList.Count - 1; i >= 0; i--)
			{
				TutorialUIElement element = m_elementList[i];
				element.Update(currentTime, controller); // update position or whatever
				
				if(element.TransitionStage > HelpInfo.HelpInfoStage.Closing)
				{
					element.Destroy();
					m_elementList.Remove(element);
				}
			}
			
		}
	}
}
