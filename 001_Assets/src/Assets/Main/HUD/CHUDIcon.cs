/*
 * Builds one NGUI HUD icon: a root GameObject parented under a given object and sharing its layer,
 * plus a child that carries a centred, sliced UISprite from the given atlas. Size and scale
 * setters act on the root, so they multiply the child's fixed half scale. The position setters
 * convert between screen-style coordinates (origin top-left, y down) and local coordinates centred
 * on the screen, and GetPosition undoes that conversion. An active flag is kept beside the
 * GameObject state, and a static helper finds an icon in a list by its NPC server ID.
 */
using UnityEngine;
using System.Collections.Generic;
	
namespace Assets.Main.HUD
{
	public class CHUDIcon
	{
		private readonly GameObject m_rootObject;
		private readonly GameObject m_backgroundObject;
		private readonly UISprite m_sprite;
		private readonly Transform m_rootObjectTransform;
		
		internal CBasicNPC m_basicNPC;
		internal CBasicPC m_basicPC;
		internal SII_TYPE m_iconType;
		internal float m_iconsize;
		
		internal Vector3 m_pos = Vector3.zero;
		
		private bool m_active = true;
	
		internal CHUDIcon( string filename, GameObject parent, CBasicPC basicPC, CBasicNPC basicNPC, SII_TYPE iconType, UIAtlas atlas, int depth) 
		{
			string texturePath = filename;
			
			m_rootObject = new GameObject(texturePath);
			// The child is created with UISprite already attached, so the GetComponent call below
			// finds it.
			m_backgroundObject = new GameObject(texturePath, new System.Type[]{typeof(UISprite)});
			
			m_basicPC = basicPC;
			m_basicNPC = basicNPC;
			m_iconType = iconType;
			
			m_rootObject.name = texturePath;
			m_rootObject.gameObject.layer = parent.gameObject.layer;
			
			m_rootObjectTransform = m_rootObject.transform;
			m_rootObjectTransform.parent = parent.transform;
			m_rootObjectTransform.localScale = new Vector3( 1,1,1 );
			
			m_backgroundObject.gameObject.layer = m_rootObject.layer;
			m_backgroundObject.transform.parent = m_rootObjectTransform;
			
			Transform t = m_backgroundObject.transform;
			
			t.localPosition = new Vector3( 0,0,0 );				 
			
			UISprite mainSprite = m_backgroundObject.GetComponent<UISprite>();
			mainSprite.spriteName = texturePath;
			mainSprite.pivot = UIWidget.Pivot.Center;
			mainSprite.atlas = atlas;
			mainSprite.type = UISprite.Type.Sliced;
			mainSprite.depth = depth;
			
			// A 1x1 size is set first and MakePixelPerfect then resizes the sprite from its atlas
			// art.
			mainSprite.width = 1;
			mainSprite.height = 1;
			mainSprite.MakePixelPerfect();
			
			// Root scale set later by setIconSize or setScale applies on top of this half scale.
			t.localScale = new Vector3( 0.5f,0.5f,0.5f );
			
			m_sprite = mainSprite;
		}
		
		internal GameObject RootObject
		{
			get { return m_rootObject; }
		}
		
		internal Transform RootObjectTransform
		{
			get { return m_rootObjectTransform; }
		}
		
		internal GameObject BackgroundObject
		{
			get { return m_backgroundObject; }
		}
		
		internal UISprite IconSprite
		{
			get { return m_sprite; }
		}
	
		public void setIconSize( float newSize )
		{
			m_iconsize = newSize;
			// Z scale stays 1 here, whereas setScale scales all three axes.
			m_rootObjectTransform.localScale = new Vector3( m_iconsize, m_iconsize, 1 );
		}
		
		public void setPosition( Vector3 newPos )
		{
			m_pos = newPos;
			// With an 800x600 screen, newPos (100,50,0) becomes local (-300,250,0); m_pos keeps
			// the screen-style value.
			m_rootObjectTransform.localPosition = new Vector3( newPos .x - Screen.width / 2f,  Screen.height / 2f - newPos.y, newPos.z + 0 );			
		}
		
		public Vector3 GetPosition()
		{
			// Inverse of setPosition: local (-300,250) on 800x600 gives (100,50). It reads the
			// transform rather than m_pos, so it also reflects SetLiteralPosition.
			Vector3 graphicsUtilityPos = m_rootObjectTransform.localPosition;
			Vector3 newPos = new Vector3( graphicsUtilityPos.x + Screen.width / 2f,
										  Screen.height / 2f - graphicsUtilityPos.y,
										  graphicsUtilityPos.z );
			return newPos;
		}
		
		public void SetLiteralPosition( Vector3 newPos )
		{
			// m_pos holds a local value here, so its meaning depends on which setter ran last.
			m_pos = newPos;
			m_rootObjectTransform.localPosition = new Vector3( newPos.x, newPos.y, newPos.z );
		}
		
		public void setScale( float scale )
		{
			m_rootObjectTransform.localScale = new Vector3( scale, scale,scale );
		}
		
		public void Destroy()
		{
			// Destroying the root also destroys the child sprite object.
			Object.Destroy( m_rootObject );
		}
		
		public void SetActive( bool newActive )
		{
			// Unity's null comparison is true for a destroyed object, so after Destroy only the
			// flag changes.
			if ( m_rootObject != null ) { CUtilities.SetActiveRecursively( m_rootObject, newActive ); }
			m_active = newActive;
		}
		
		public bool IsActive()
		{
			return m_active;	
		}
		
		internal static CHUDIcon GetIconForServerID( int serverID, List<CHUDIcon> theList )
		{
			CHUDIcon iconToReturn = null;
			
			// Stops at the first match, skips null entries and returns null when nothing matches.
			for( int i=0; i<theList.Count && iconToReturn==null; i++ )
			{
				CHUDIcon loopIcon = theList[i];
				if( loopIcon == null )
				{
					continue;	
				}
					
				// Matches on the NPC's server ID only; m_basicPC is not consulted.
				if( loopIcon.m_basicNPC.m_serverID == serverID )
				{
					iconToReturn = theList[i];	
				}
			}
			
			return iconToReturn;
		}
		
		internal void SetIconImage( string iconImage )
		{	
			m_rootObject.name = iconImage;
			
			// Each call adds another UITexture to the child; the "as" cast yields null if the
			// loaded asset is not a Texture2D.
			UITexture ut = m_backgroundObject.AddComponent<UITexture>();
			
			ut.mainTexture = Resources.Load( "Icons/" + iconImage ) as Texture2D;
		}
		
		internal void SetIconImageTo( string iconImage )
		{	
			m_rootObject.name = iconImage;
			// Swaps the sprite name within the same atlas instead of loading a texture.
			m_sprite.spriteName = iconImage;
		}
	}
	
}
