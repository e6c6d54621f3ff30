/*
 * Sizes and toggles the parts of a downloading screen built from a named child hierarchy. Awake
 * finds each part with CUtilities.RecursiveFind and caches it, runs resize once to fit the current
 * screen, then activates the object. The other internal methods use those cached fields, so they
 * only work after Awake. The enable methods and setUpdateDetails show or hide parts and set the
 * tip text, and Destroy tears the cached parts down.
 */
using UnityEngine;
using System;
using Assets.Engine.Consts;



class DownloadingScreen : MonoBehaviour
{
	UITexture m_imgBackground;
	UITexture m_imgClearBackground;
	GameObject m_bottomBase;
	UISprite m_imgBottomBannerLeft;
	UISprite m_imgBottomBannerRight;
	GameObject m_topBase;
	UISprite m_imgTopBannerLeft;
	UISprite m_imgTopBannerRight;
	GameObject m_imgTitle;
	UITexture m_imgTitleTexture;
	GameObject m_rootlblTips;
	UISprite m_imgTipsLeft;
	UISprite m_imgTipsRight;
	UILabel m_lblUpdateDetails;
	UILabel m_lblInstall;
	GameObject m_rootLoadingLogo;
	UISprite m_imgLoadingLogo;
	  

		
	internal void Awake()
	{
		
		{
			// Child parts are searched under m_bottomBase, m_topBase, m_rootlblTips or
			// m_rootLoadingLogo, so each parent must be found before its children.
			m_imgBackground = CUtilities.RecursiveFind(gameObject,"imgBackground").GetComponent<UITexture>();
			m_imgClearBackground = CUtilities.RecursiveFind(gameObject,"imgClearBackground").GetComponent<UITexture>();
			m_bottomBase = CUtilities.RecursiveFind(gameObject,"bottomBanner").gameObject;
			m_imgBottomBannerLeft = CUtilities.RecursiveFind(m_bottomBase,"imgBottomBannerLeft").GetComponent<UISprite>();
			m_imgBottomBannerRight = CUtilities.RecursiveFind(m_bottomBase,"imgBottomBannerRight").GetComponent<UISprite>();
			m_topBase = CUtilities.RecursiveFind(gameObject,"topBanner").gameObject;
			m_imgTopBannerLeft = CUtilities.RecursiveFind(m_topBase,"imgTopBannerLeft").GetComponent<UISprite>();
			m_imgTopBannerRight = CUtilities.RecursiveFind(m_topBase,"imgTopBannerRight").GetComponent<UISprite>();
			m_imgTitle = CUtilities.RecursiveFind(gameObject, "imgTitle").gameObject;
			m_imgTitleTexture = CUtilities.RecursiveFind(gameObject, "imgTitle").GetComponent<UITexture>();
			m_rootlblTips = CUtilities.RecursiveFind(gameObject, "rootlblTips").gameObject;
			m_imgTipsLeft = CUtilities.RecursiveFind(m_rootlblTips,"imgTipsLeft").gameObject.GetComponent<UISprite>();
			m_imgTipsRight = CUtilities.RecursiveFind(m_rootlblTips,"imgTipsRight").gameObject.GetComponent<UISprite>();
			m_lblUpdateDetails = CUtilities.RecursiveFind(m_rootlblTips,"lblUpdateDetails").gameObject.GetComponent<UILabel>();
			m_lblInstall = CUtilities.RecursiveFind(m_rootlblTips,"lblInstall").gameObject.GetComponent<UILabel>();
			m_rootLoadingLogo = CUtilities.RecursiveFind(gameObject, "rootLoadingLogo");
			m_imgLoadingLogo = CUtilities.RecursiveFind(m_rootLoadingLogo,"imgLogo").GetComponent<UISprite>();	
		}
	
		resize();
		gameObject.SetActive(true);
	
	}
		
	
	void resize()
	{
		float screenDim;
		
		// screenDim is the shorter screen side, so both 1280x720 and 720x1280 give 720.
		if(Screen.height > Screen.width)
		{
			screenDim = Screen.width;
		}
		else
		{
			screenDim = Screen.height;
		}
		
		// One half-step of scale per full 160 pixels: 720/160 is 4.5, floored to 4 and halved to
		// 2.0, and any side under 160 gives 0.
		float scalingFactor = (float)(System.Math.Floor((double)(screenDim/160))/2);
		
		Vector2 backgroundMeasurements = new Vector2(1024, 576);
		
		// The background keeps a 1024:576 aspect with its height set to screenDim: 720 gives a
		// ratio of 1.25 and a width of 1280.
		float backgroundRatio =  screenDim/backgroundMeasurements.y; 
		m_imgBackground.height = (int)(screenDim);
		m_imgBackground.width= (int)(backgroundMeasurements.x * backgroundRatio);
		
		//resize the little dots, but because of the pivot etc. here stuff works a little differently
		
		CController.resizeObject(m_rootLoadingLogo);
		float oldScale = m_lblInstall.transform.localScale.x;
		m_lblInstall.transform.localScale = new Vector3(scalingFactor * oldScale, scalingFactor * oldScale, scalingFactor * oldScale);
		oldScale = m_lblUpdateDetails.transform.localScale.x;
		m_lblUpdateDetails.transform.localScale = new Vector3(scalingFactor * oldScale, scalingFactor * oldScale, scalingFactor * oldScale);
		
		m_imgClearBackground.width = Screen.width;
		m_imgClearBackground.height = Screen.height;
		
		//the top one is wider and barely the full height
		float tempHeight = (Screen.height)/10;
		// Both values come from integer division before the float conversion: on 1280x720,
		// tempHeight is 72 and tempWidth is 182.
		float tempWidth = (Screen.width)/7;
		
		float bannerWidth = m_imgTopBannerLeft.width;
		
		// ratio is taken before the left height is overwritten, and the right sprite reuses the
		// left's ratio and width, so both top halves get the same size.
		float ratio = tempHeight/m_imgTopBannerLeft.height;
		
		m_imgTopBannerLeft.height = (int)tempHeight;
		m_imgTopBannerLeft.width = (int)(ratio*bannerWidth) + 2;
		// Each top half is at least half the screen plus 2 pixels, so the two halves span the
		// width; on a 1280 screen that minimum is 642.
		if(m_imgTopBannerLeft.width < Screen.width/2)
		{
			m_imgTopBannerLeft.width = Screen.width/2 + 2;
		}
		
		m_imgTopBannerRight.height = (int)tempHeight;
		m_imgTopBannerRight.width = (int)(ratio*bannerWidth) + 2;
		if(m_imgTopBannerRight.width < Screen.width/2)
		{
			m_imgTopBannerRight.width = Screen.width/2 + 2;
		}				
		
		bannerWidth = m_imgBottomBannerLeft.width;
		
		// The bottom banners take tempWidth as their height, and their width is scaled by the same
		// factor to keep the left sprite's aspect, plus 4.
		ratio = tempWidth/m_imgBottomBannerLeft.height;
		
		m_imgBottomBannerLeft.height = (int)tempWidth;
		m_imgBottomBannerLeft.width = (int)(ratio*bannerWidth) + 4;
		
		m_imgBottomBannerRight.height = (int)tempWidth;
		m_imgBottomBannerRight.width = (int)(ratio*bannerWidth) + 4;
		
		
		
		// The two tip halves share three quarters of the width, so 1280 gives 960 and each half is
		// 480. Their height is four fifths of the bottom banner height, at least 64, so 182 gives
		// 145.
		int tempSmallRatio = (Screen.width/4) * 3;
		float tempSmallHeight = ((m_imgBottomBannerLeft.height/5.0f) * 4);
		if(tempSmallHeight < 64)
			tempSmallHeight = 64;
		
		m_imgTipsLeft.width = (int)(tempSmallRatio/2);
		m_imgTipsLeft.height = (int)tempSmallHeight;
		
		m_imgTipsRight.width = (int)(tempSmallRatio/2);
		m_imgTipsRight.height = (int)tempSmallHeight;
		
		//title takes up half the screen on all of them since its kind of wierd z shaped
		
		Vector2 imgDimensions = new Vector2(m_imgTitleTexture.width, m_imgTitleTexture.height);
		int titleRatio = (Screen.width/2)*1;
		// The title is half the screen wide and keeps its aspect, so a 512x256 texture on a 1280
		// screen becomes 640x320.
		float scaleFactor = titleRatio/imgDimensions.x;
		
		m_imgTitleTexture.width = titleRatio;
		m_imgTitleTexture.height = (int)(scaleFactor*imgDimensions.y);
	
		m_lblUpdateDetails.gameObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
		m_lblInstall.gameObject.transform.localScale = new Vector3(CController.m_uiScaling * 0.66f, CController.m_uiScaling * 0.66f, CController.m_uiScaling * 0.66f);
		m_lblInstall.width = Screen.width-50;
	
	}

	internal bool isLoadingLogoEnabled()
	{
		// activeSelf is the logo root's own flag and stays true even when a parent is inactive.
		return m_rootLoadingLogo.activeSelf;
	}
	
	internal void enableLoadingLogo(bool enable)
	{
		m_rootLoadingLogo.SetActive(enable);
	}
	
	internal void enableTitleImage(bool enable)
	{
		m_imgTitle.SetActive(enable);
	}
	
	internal void setUpdateDetails(string text)
	{
		m_lblUpdateDetails.text = text;
	}
	
	internal void enableBanners(bool enable)
	{
		m_imgBottomBannerLeft.gameObject.SetActive(enable);
		m_imgTopBannerLeft.gameObject.SetActive(enable);
		m_imgBottomBannerRight.gameObject.SetActive(enable);
		m_imgTopBannerRight.gameObject.SetActive(enable);
		
	}
		
	internal void Destroy()
	{
		// Components and GameObjects are both passed in: a component is removed from its object, a
		// GameObject is removed whole, and Destroy(this) removes only this component.
		GameObject.Destroy(m_imgBackground);
		GameObject.Destroy(m_imgClearBackground);
		GameObject.Destroy(m_imgBottomBannerLeft);
		GameObject.Destroy(m_imgBottomBannerRight);
		GameObject.Destroy(m_bottomBase);
		GameObject.Destroy(m_imgTopBannerLeft);
		GameObject.Destroy(m_imgTopBannerRight);
		GameObject.Destroy(m_topBase);
		GameObject.Destroy(m_imgTitle);
		GameObject.Destroy(m_imgTipsLeft);
		GameObject.Destroy(m_imgTipsRight);
		GameObject.Destroy(m_rootlblTips);
		GameObject.Destroy(m_lblUpdateDetails);
		GameObject.Destroy(m_imgLoadingLogo);
		GameObject.Destroy(m_rootLoadingLogo);
		
		GameObject.Destroy(this);
		System.GC.Collect();
	}
}
