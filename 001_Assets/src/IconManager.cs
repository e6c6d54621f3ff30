/*
 * Pools CIcon and CIconBackground objects under one parent GameObject so pages of icons can be
 * redrawn without recreating them. RefreshPage zeroes the used counters and hides everything;
 * later Add calls then reuse pooled objects before building new ones, and each returned object is
 * activated. RefreshIcon updates an existing icon in place, falling back to AddIcon.
 */
using System.Collections.Generic;
using UnityEngine;

public class IconManager
{
	private IIconProcessor m_iconProcessor;
	private UIFont m_uiFont;
	private Dictionary<int, CIcon> m_icons = new Dictionary<int, CIcon>();
	private List<CIconBackground> m_backgroundIcons = new List<CIconBackground>();
	private int m_usedIconCount;
	private int m_usedBackgroundIcons;
	private GameObject m_parentGameObject;
		
	
	public IconManager( IIconProcessor processor, UIFont font, GameObject parent)
	{
		m_iconProcessor = processor;
		m_uiFont = font;
		m_parentGameObject = parent;
	}
	
	internal List<CIcon> IconValueList { 
		get { 
			// Returns a new list, so callers can't change the dictionary through it.
			List<CIcon> theList = new List<CIcon>( m_icons.Values );
			return theList;
		} 
	}
	
	internal List<CIconBackground> BackgroundIconList { get { return m_backgroundIcons; } }
	
	internal CIcon AddIcon( string filename, string backgroundFilename, int index, int number, int server_id, ICON_TYPE iconType, float iconsize, bool prescaled, bool isFavourite, string favouriteOverlayFilename ) 
	{
		CIcon icon;
		
		// A new icon is built only when every pooled icon is in use; its key is the dictionary
		// count, so keys run 0, 1, 2 and do not follow the index argument.
		if ( m_icons.Keys.Count == m_usedIconCount )
		{
			icon =  new CIcon( m_iconProcessor, filename, m_parentGameObject, backgroundFilename, index, number, server_id, iconType, iconsize, m_uiFont, prescaled, isFavourite, favouriteOverlayFilename, 0.75f );
			m_icons.Add( m_icons.Keys.Count, icon );
			m_usedIconCount++;
		}
		else
		{
			// The reuse path looks up the caller's index rather than the used count.
			icon = m_icons[index];
			icon.SetupIconWithData( m_iconProcessor, filename, m_parentGameObject, backgroundFilename, index, number, server_id, iconType, iconsize, m_uiFont, prescaled, isFavourite, "favourite_overlay", 0.75f );
			m_usedIconCount++;
		}
		
		icon.SetActive( true );
		
		return icon;
	}
	
	
	internal CIcon RefreshIcon( string filename, string backgroundFilename, int index, int number, int server_id, ICON_TYPE iconType, float iconsize, bool prescaled, bool isFavourite ) 
	{
		CIcon icon;
		
		// Updating in place leaves m_usedIconCount unchanged.
		if ( m_icons.ContainsKey( index ) )
		{
			icon = m_icons[index];
			icon.SetupIconWithData( m_iconProcessor, filename, m_parentGameObject, backgroundFilename, index, number, server_id, iconType, iconsize, m_uiFont, prescaled, isFavourite, "favourite_overlay", 0.75f );
		}
		else
		{
			icon = AddIcon( filename, backgroundFilename, index, number, server_id, iconType, iconsize, prescaled, isFavourite, "favourite_overlay" );
		}
		
		return icon;
	}
	
	internal void RefreshPage()
	{
		// Zeroing the counters makes the next Add calls reuse pooled objects from the start.
		m_usedIconCount = 0;
		m_usedBackgroundIcons = 0;
		
		foreach( CIcon i in m_icons.Values )
		{
			if ( i != null ) i.SetActive( false );
		}
		
		for( int i=0; i<m_backgroundIcons.Count; i++ )
		{
			m_backgroundIcons[i].SetActive( false );
		}
	}
	
	internal CIconBackground AddBackgroundIcon( int index, float iconsize, bool prescaled )
	{
		CIconBackground background;
		
		// Same pooling rule as AddIcon: new only when every background is in use, otherwise reused
		// by index.
		if( m_backgroundIcons.Count == m_usedBackgroundIcons )
		{
			background = new CIconBackground( m_iconProcessor, m_parentGameObject, iconsize, prescaled );
			m_backgroundIcons.Add( background );
			m_usedBackgroundIcons++;
		}
		else
		{
			background = m_backgroundIcons[index];
			m_usedBackgroundIcons++;
		}
        
		background.SetActive( true );
		return background;	
	}
}
