using UnityEngine;
using System;
using Lidgren.Network;
using Assets.Engine.Consts;

class ControllerLoadingScreen : BasicLoadingScreen
{

    #region Private members
    private const double TIPS_UPDATE_TIME = 5;
    private const double BACKGROUND_UPDATE_TIME = 30;

    private UIPanel m_pnlLoading;

    private GameObject m_LoadingScreenBase;
    private UITexture m_imgBackground;
    private UITexture m_imgClearBackground;

    private GameObject m_bottomBase;
    private UISprite m_imgBottomBannerLeft;
    private UISprite m_imgBottomBannerRight;

    private GameObject m_topBase;
    private UISprite m_imgTopBannerLeft;
    private UISprite m_imgTopBannerRight;

    private UILabel m_lblInstall;

    private GameObject m_imgTitle;

    private GameObject m_rootlblTips;
    private UILabel m_lblTips;
    private UISprite m_imgTipsLeft;
    private UISprite m_imgTipsRight;

    private GameObject m_rootLblUpdateDetails;
    private UILabel m_lblUpdateDetails;

    private GameObject m_rootLoadingLogo;
    private UIAnchor m_loadingLogoAnchor;
    private UISprite m_imgLoadingLogo;
    private UILabel m_lblLoading;

    private TipsLoader m_tipsLoader;

    private LoadingScreenMode m_LoadingScreenMode;
    private bool m_tipsEnabled;
    private bool m_patchTipsEnabled;

    private double m_tipsNextUpdate;
    private double m_backgroundNextUpdate;

    private String m_imageName = string.Empty;

    #endregion

    #region Constructor
    internal ControllerLoadingScreen(CController controller, string image)
        : base(controller, CH_LayerManager.PriorityLevel.ControllerLoading)
    {

        GameObject l_LoadingResource = UnityEngine.Resources.Load("prefabs/LoadingScreenTemplate") as GameObject;
        m_LoadingScreenBase = UnityEngine.Object.Instantiate(l_LoadingResource) as GameObject;
        m_LoadingScreenBase.transform.parent = m_controller.m_overlayPanel.transform;
        m_LoadingScreenBase.transform.localScale = new Vector3(1, 1, 1);
        m_LoadingScreenBase.transform.localPosition = new Vector3(0, 0, 0);
        
        m_pnlLoading = m_LoadingScreenBase.GetComponent<UIPanel>();

        m_imgBackground = m_LoadingScreenBase.transform.Find("imgBackground").GetComponent<UITexture>();
        UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);
        m_imgBackground.mainTexture = GetImageTexture(m_imageName);

        //Scale background image to fit screen.
        m_imgBackground.width = Screen.width;
        m_imgBackground.height = Screen.height;

        m_imgClearBackground = m_LoadingScreenBase.transform.Find("clearBackground").GetComponent<UITexture>();

        m_bottomBase = m_LoadingScreenBase.transform.Find("bottomBanner").gameObject;
        m_imgBottomBannerLeft = m_bottomBase.transform.Find("imgBottomBannerLeft").GetComponent<UISprite>();
        m_imgBottomBannerRight = m_bottomBase.transform.Find("imgBottomBannerRight").GetComponent<UISprite>();

        m_topBase = m_LoadingScreenBase.transform.Find("topBanner").gameObject;
        m_imgTopBannerLeft = m_topBase.transform.Find("imgTopBannerLeft").GetComponent<UISprite>();
        m_imgTopBannerRight = m_topBase.transform.Find("imgTopBannerRight").GetComponent<UISprite>();

        m_imgTitle = m_LoadingScreenBase.transform.Find("imgTitle").gameObject;

        m_rootlblTips = m_LoadingScreenBase.transform.Find("rootlblTips").gameObject;
        m_lblTips = m_rootlblTips.transform.Find("lblTips").gameObject.GetComponent<UILabel>();
        m_imgTipsLeft = m_rootlblTips.transform.Find("imgTipsLeft").gameObject.GetComponent<UISprite>();
        m_imgTipsRight = m_rootlblTips.transform.Find("imgTipsRight").gameObject.GetComponent<UISprite>();

        m_rootLblUpdateDetails = m_LoadingScreenBase.transform.Find("rootUpdateDetails").gameObject;
        m_lblUpdateDetails = m_rootLblUpdateDetails.transform.Find("lblUpdateDetails").gameObject.GetComponent<UILabel>();
        m_lblInstall = m_rootLblUpdateDetails.transform.Find("lblInstall").gameObject.GetComponent<UILabel>();

        m_rootLoadingLogo = CUtilities.RecursiveFind(m_LoadingScreenBase, "rootLoadingLogo");
        m_loadingLogoAnchor = m_rootLoadingLogo.GetComponent<UIAnchor>();
        m_imgLoadingLogo = m_rootLoadingLogo.transform.Find("imgLogo").GetComponent<UISprite>();
        m_lblLoading = m_rootLoadingLogo.transform.Find("lblLoading").GetComponent<UILabel>();

        m_imageName = image;

        m_tipsLoader = new TipsLoader();

        resize();
    }
    #endregion
    #region Getters + Setters
    internal LoadingScreenMode getLoadingScreenMode()
    {
        return m_LoadingScreenMode;
    }
    
    internal string ImageName
    {
        get
        {
            return m_imageName;
        }
    }

    void resize()
    {
        float min = Screen.height;
        if (min > Screen.width)
            min = Screen.width;

        CController.resizeObject(m_rootLblUpdateDetails);
        CController.resizeObject(m_rootLoadingLogo);

        m_imgClearBackground.width = Screen.width;
        m_imgClearBackground.height = Screen.height;

        float height = (Screen.height / 10);
        float width = Screen.width / 7;

        float scale = m_imgTopBannerLeft.width;
        float textScale = height / m_imgTopBannerLeft.height;
        m_imgTopBannerLeft.height = (int)height;
        m_imgTopBannerLeft.width = (int)(textScale * scale) + 2;
        if (m_imgTopBannerLeft.width < Screen.width/2)
            m_imgTopBannerLeft.width = Screen.width/2 + 2;

        m_imgTopBannerRight.height = (int)height;
        m_imgTopBannerRight.width = (int)(textScale * scale) + 2;
        if (m_imgTopBannerRight.width < Screen.width / 2)
            m_imgTopBannerRight.width = Screen.width / 2 + 2;

        float x = m_imgBottomBannerLeft.width;
        textScale = width / m_imgBottomBannerLeft.height;
        m_imgBottomBannerLeft.height = (int)width;
        m_imgBottomBannerLeft.width = (int)(textScale * x) + 4;

        m_imgBottomBannerRight.height = (int)width;
        m_imgBottomBannerRight.width = (int)(textScale * scale) + 4;

        int textWidth = Screen.width/4*3;
        float textHeight = m_imgBottomBannerLeft.height/5.0f*4.0f;
        if (textHeight < 64.0f)
            textHeight = 64.0f;

        m_imgTipsLeft.width = textWidth/2;
        m_imgTipsLeft.height = (int)textHeight;

        m_imgTipsRight.width = textWidth/2;
        m_imgTipsRight.height = (int)textHeight;

        Vector3 curScale = m_lblTips.transform.localScale;
        m_lblTips.transform.localScale = new Vector3(curScale.x * CController.m_uiScaling, curScale.y * CController.m_uiScaling, curScale.z * CController.m_uiScaling);

        m_lblTips.width = m_imgTipsLeft.width*2-5;

        Vector2 textSize = new Vector2(m_imgTitle.GetComponent<UITexture>().width, m_imgTitle.GetComponent<UITexture>().height);
        int titleWidth = Screen.width / 2 * 1;
        float titleScale = titleWidth / textSize.x;
        m_imgTitle.GetComponent<UITexture>().width = titleWidth;
        m_imgTitle.GetComponent<UITexture>().height = (int)(titleScale * textSize.y);

    }

    internal LoadingScreenMode getMode()
    {
        return m_LoadingScreenMode;
    }

    internal void setLoadingScreenMode(LoadingScreenMode screenMode)
    {
        int max = Screen.height;
        int min = Screen.width;
        if (Screen.width < Screen.height)
        {
            max = min;
            min = Screen.height;
        }

        m_LoadingScreenMode = screenMode;
        switch (screenMode)
        {
            case LoadingScreenMode.Splash:
                UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);
                m_imgBackground.mainTexture = GetImageTexture(m_imageName);

                Vector2 imgSize = new Vector2(960,640);
                float ratio = max / imgSize.y;

                m_imgBackground.height = max;
#if UNITY_IPHONE
                    if (Screen.width >= 960)
                        m_imgBackground.width = 960;
                    else
                        m_imgBackground.width = (int)(imgSize.x * ratio);
#else
                m_imgBackground.width = (int)(imgSize.x * ratio);
#endif

                enableBanners(false);
                enableTitleImage(false);
                enableLoadingLogo(false);
                enableLoadingText(false);
                enableTips(false);
                enableLblUpdateDetails(false);
                m_tipsEnabled = false;
                m_patchTipsEnabled = false;
                break;

            case LoadingScreenMode.Preload:
            case LoadingScreenMode.InterScreen:
                UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);
                m_imgBackground.mainTexture = GetImageTexture(m_imageName);

                Vector2 imgSize2 = new Vector2(960,640);
                float ratio2 = max / imgSize2.y;
                 

                m_imgBackground.height = max;
#if UNITY_IPHONE
                    if (Screen.width >= 960)
                        m_imgBackground.width = 960;
                    else
                        m_imgBackground.width = (int)(imgSize2.x * ratio2);
#else
                m_imgBackground.width = (int)(imgSize2.x * ratio2);
#endif

                enableBanners(false);
                enableTitleImage(false);
                enableLoadingLogo(true);
                setLogoPivot(UIWidget.Pivot.Right);
                setLogoAnchorSide( UIAnchor.Side.Right, m_pnlLoading.gameObject);
                setLogoAnchorPosition( -0.04f, -0.4f);
                enableLoadingText(true);
                enableTips(false);
                enableLblUpdateDetails(false);
                m_tipsEnabled = false;
                m_patchTipsEnabled = false;
                break;

            case LoadingScreenMode.LevelLoad:

                Vector2 imgSize3 = new Vector2(1024, 576);
                float ratio3 = max / imgSize3.y;

                m_imgBackground.height = max;
                m_imgBackground.width = (int)(imgSize3.x * ratio3);
                int randNum = UnityEngine.Random.Range(1, 4);
                UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);
                m_imgBackground.mainTexture = GetImageTexture(m_imageName, randNum);

                enableBanners(true);
                enableTitleImage(true);
                enableTips(true);
                enableLoadingLogo(true);
                setLogoPivot(UIWidget.Pivot.Left);
                setLogoAnchorSide(UIAnchor.Side.Right, m_imgTipsRight.gameObject);
                setLogoAnchorPosition(0, 0);
                enableLoadingText(false);
                enableLblUpdateDetails(false);

                m_tipsLoader.loadTipsText();

                m_tipsEnabled = true;
                m_patchTipsEnabled = false;
                m_lblTips.text = string.Empty;
                break;

            case LoadingScreenMode.Other:
                m_imgBackground.gameObject.SetActive(false);
                enableBanners(false);
                enableTitleImage(false);
                enableLblUpdateDetails(false);
                enableTips(false);
                enableLoadingLogo(true);
                setLogoPivot(UIWidget.Pivot.Center);
                setLogoAnchorPosition( 0, -0.15f);
                setLogoAnchorSide(UIAnchor.Side.Center, this.m_pnlLoading.gameObject);
                enableLoadingText(false);
                m_tipsEnabled = false;
                m_patchTipsEnabled = false;
                break;

            case LoadingScreenMode.Unpacking:
                Vector2 imgSize4 = new Vector2(1024, 576);
                float ratio4 = max / imgSize4.y;

                m_imgBackground.height = max;
                m_imgBackground.width = (int)(imgSize4.x * ratio4);
                int randomNum = UnityEngine.Random.Range(1, 4);

                UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);
                m_imgBackground.mainTexture = this.GetImageTexture(m_imageName, randomNum);
                m_backgroundNextUpdate = NetTime.Now + BACKGROUND_UPDATE_TIME;
                
                m_tipsNextUpdate = NetTime.Now + TIPS_UPDATE_TIME;
                
                enableTitleImage(true);
                enableLoadingLogo(false);
                setLogoPivot(UIWidget.Pivot.Left);
                setLogoAnchorSide(UIAnchor.Side.Right, m_imgTipsRight.gameObject);
                setLogoAnchorPosition(0, 0);
                enableLoadingText(false);
                enableLblUpdateDetails(true);
                enableTips(true);
                m_tipsEnabled = false;
                m_tipsLoader.loadPatchTipsText();
                m_patchTipsEnabled = true;
                m_lblTips.text = m_tipsLoader.PatchTipsText[0];
                enableBanners(true);
                break;

			case LoadingScreenMode.Reconnecting:

                m_backgroundNextUpdate = NetTime.Now + 1;
                m_imgClearBackground.gameObject.SetActive(false);

                UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);

                GameObject tempObject = new GameObject();
                tempObject.transform.parent = m_pnlLoading.transform;
                tempObject.layer = m_pnlLoading.gameObject.layer;
                tempObject.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
                tempObject.AddComponent<UIWidget>().depth = 10;

                GameObject recon = new GameObject();
                recon.transform.parent = tempObject.transform;
                recon.layer = m_pnlLoading.gameObject.layer;
                recon.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                UILabel reconLabel = recon.AddComponent<UILabel>();
                reconLabel.bitmapFont = m_lblTips.bitmapFont;
                reconLabel.name = "reconnectingLabel";
                reconLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
                reconLabel.text = "Reconnecting..";
                reconLabel.depth = 11;

                enableBanners(false);
                enableTitleImage(false);
                enableLoadingLogo(false);
                enableLoadingText(false);
                enableTips(false);
                enableLblUpdateDetails(false);
                m_tipsEnabled = false;
                m_patchTipsEnabled = false;
                break;

            default:
                break;
        }
    }

    internal bool isLoadingLogoEnabled()
    {
        return m_rootLoadingLogo.activeSelf;
    }

    internal void enableLoadingLogo(bool enable)
    {
        m_rootLoadingLogo.SetActive(enable);
    }

    internal void enableLoadingText(bool enable)
    {
        m_lblLoading.gameObject.SetActive(enable);
    }

    internal void enableTitleImage(bool enable)
    {
        m_imgTitle.SetActive(enable);
    }

    internal void update()
    {
        if (m_tipsLoader.TipsText != null && m_tipsLoader.TipsText.Count > 0 && m_tipsEnabled)
        {
            if (NetTime.Now > m_tipsNextUpdate)
            {
                int textNum = CommonValues.m_rand.Next(m_tipsLoader.TipsText.Count);
                m_lblTips.text = m_tipsLoader.TipsText[textNum];
                m_tipsNextUpdate = NetTime.Now + TIPS_UPDATE_TIME;
            }
        }

        if (m_tipsLoader.PatchTipsText != null && m_tipsLoader.PatchTipsText.Count > 0 && m_patchTipsEnabled)
        {
            if (NetTime.Now > m_tipsNextUpdate)
            {
                int textNum = CommonValues.m_rand.Next(m_tipsLoader.PatchTipsText.Count);
                m_lblTips.text = m_tipsLoader.PatchTipsText[textNum];
                m_tipsNextUpdate = NetTime.Now + TIPS_UPDATE_TIME;
            }
        }

        if (m_LoadingScreenMode == LoadingScreenMode.Unpacking)
        {
            if (NetTime.Now > m_backgroundNextUpdate)
            {
                string[] str = m_imgBackground.mainTexture.name.Split('_');
                int currentImage = int.Parse(str[str.Length-1]);

                int ranImage = UnityEngine.Random.Range(1,4);

                if (ranImage == currentImage)
                {
                    if (ranImage == 5)
                        ranImage--;
                    else
                        ranImage++;
                }

                UnityEngine.Resources.UnloadAsset((UnityEngine.Object)m_imgBackground.mainTexture);
                m_imgBackground.mainTexture = GetImageTexture(m_imageName, ranImage);
                m_backgroundNextUpdate = NetTime.Now + BACKGROUND_UPDATE_TIME;
            }

            if (!isLoadingLogoEnabled())
                enableLoadingLogo(true);
        }
		else if (m_LoadingScreenMode == LoadingScreenMode.Reconnecting)
		{
			if (NetTime.Now > m_backgroundNextUpdate)
			{
                GameObject tempRecon = GameObject.Find("reconnectingLabel");
                UILabel label = tempRecon.GetComponent<UILabel>();
                if (label.text.Contains("..."))
                    label.text = "Reconnecting.";
                else
                    label.text += ".";

                m_backgroundNextUpdate = NetTime.Now + 1;

			}
		}
    }

    public void DisableOnlyOnceText()
    {
        m_lblInstall.enabled = false;
    }

    public void EnableOnlyOnceText()
    {
        m_lblInstall.enabled = true;
    }

    internal void setLogoAnchorPosition(float X, float Y)
    {
        m_loadingLogoAnchor.relativeOffset = new Vector2(X, Y);
    }
    internal void setLogoAnchorSide(UIAnchor.Side newSide, GameObject newContainer)
    {
        m_loadingLogoAnchor.side = newSide;
        m_loadingLogoAnchor.container = newContainer;
    }
    internal void setLogoPivot(UIWidget.Pivot newPivot)
    {
        m_imgLoadingLogo.pivot = newPivot;
        m_imgLoadingLogo.transform.localPosition = new Vector3(0, 0, 0);
    }
    internal void setlblTips(string text)
    {
        m_lblTips.text = text;
    }

    internal void enableBanners(bool enable)
    {
        m_imgBottomBannerLeft.gameObject.SetActive(enable);
        m_imgTopBannerLeft.gameObject.SetActive(enable);

        m_imgBottomBannerRight.gameObject.SetActive(enable);
        m_imgTopBannerRight.gameObject.SetActive(enable);
    }

    internal void enableLblUpdateDetails(bool enable)
    {
        m_rootLblUpdateDetails.SetActive(enable);
    }
    public void UpdateDetailsText(string currentString)
    {
        m_lblUpdateDetails.text = currentString;
    }
    internal void enableTips(bool enableTipText)
    {
        m_rootlblTips.SetActive(enableTipText);
    }
    
    internal void Destroy()
    {
        m_tipsLoader.UnloadTextFiles();
        m_tipsLoader = null;

        if (m_imgBackground != null)
        {
            UnityEngine.Resources.UnloadAsset(m_imgBackground.mainTexture);
            UnityEngine.Object.Destroy(m_imgBackground);
            UnityEngine.Object.Destroy(m_imgBackground.gameObject);
        }

        UnityEngine.Resources.UnloadAsset(m_imgClearBackground.mainTexture);
        UnityEngine.Object.Destroy(m_imgClearBackground);
        UnityEngine.Object.Destroy(m_imgClearBackground.gameObject);

        UnityEngine.Object.Destroy(m_imgBottomBannerLeft);
        UnityEngine.Object.Destroy(m_imgBottomBannerRight);
        UnityEngine.Object.Destroy(m_imgBottomBannerLeft.gameObject);
        UnityEngine.Object.Destroy(m_imgBottomBannerRight.gameObject);
        UnityEngine.Object.Destroy(m_bottomBase);

        UnityEngine.Object.Destroy(m_imgTopBannerLeft);
        UnityEngine.Object.Destroy(m_imgTopBannerRight);
        UnityEngine.Object.Destroy(m_imgTopBannerLeft.gameObject);
        UnityEngine.Object.Destroy(m_imgTopBannerRight.gameObject);
        UnityEngine.Object.Destroy(m_topBase);

        UnityEngine.Object.Destroy(m_imgTitle);

        UnityEngine.Object.Destroy(m_imgTipsLeft);
        UnityEngine.Object.Destroy(m_imgTipsRight);
        UnityEngine.Object.Destroy(m_imgTipsLeft.gameObject);
        UnityEngine.Object.Destroy(m_imgTipsRight.gameObject);
        UnityEngine.Object.Destroy(m_lblTips);
        UnityEngine.Object.Destroy(m_rootlblTips);

        UnityEngine.Object.Destroy(m_lblUpdateDetails);
        UnityEngine.Object.Destroy(m_rootLblUpdateDetails);

        if (m_imgLoadingLogo.gameObject.GetComponent<UISpriteAnimation>() != null)
            UnityEngine.Object.Destroy(m_imgLoadingLogo.gameObject.GetComponent<UISpriteAnimation>());
        UnityEngine.Object.Destroy(m_imgLoadingLogo);
        UnityEngine.Object.Destroy(m_imgLoadingLogo.gameObject);
        UnityEngine.Object.Destroy(m_rootLoadingLogo);

        UnityEngine.Object.Destroy(m_LoadingScreenBase);

        System.GC.Collect();
    }
    #endregion

    #region Private methods
    private static Texture GetImageTexture(string imageName)
    {
        string texturePath = string.Format("{0}/{1}", Constants.TEXTURES_DIRECTORY, imageName);
        Texture returnTexture = UnityEngine.Resources.Load(texturePath) as Texture;
        return returnTexture;
    }

    private Texture GetImageTexture(string imageName,int randomImage)
    {
        string filename = string.Format("{0}_{1}", imageName,randomImage);
        return GetImageTexture(filename);
    }

    #endregion

    #region Types
    public enum LoadingScreenMode
    {
        UnInitiated,
        Splash,
        Preload,
        Other,
        LevelLoad,
        InterScreen,
        Unpacking,
        Reconnecting
    };
    #endregion
}
