/*
 * Measures frame rate with Lidgren's NetTime clock and shows the average in a GUIText every
 * updateInterval seconds. Each Update adds the instantaneous rate, scaled by Time.timeScale, to a
 * running sum and counts the frame. When the interval runs out, the mean is printed with two
 * decimals and coloured red below 10, yellow below 30 and green otherwise. The text is hidden
 * outside the test environment and on the Windows player.
 */
using UnityEngine;
using Lidgren.Network;

public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5F;

    private double accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private double timeleft; // Left time for current interval
    private double lastTime = 0;
    private CController controller = null;

    private void Start()
    {
        if ( !guiText )
        {
            CUtilities.logDebug("UtilityFramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }

        timeleft = updateInterval;
        lastTime = NetTime.Now;
        if ( Application.platform != RuntimePlatform.Android )
        {
            guiText.fontSize = 28;
        }
    }

    private void Update()
    {
        // Frame time comes from NetTime.Now in seconds rather than Time.deltaTime.
        double updateTime = NetTime.Now - lastTime;
        lastTime = NetTime.Now;

        timeleft -= updateTime;
        // A 0.02 s frame at timeScale 1 adds 50 to the sum.
        accum += Time.timeScale / updateTime;
        ++frames;

        if ( controller == null )
        {
            // Runs only while controller is still unset, so the visibility check normally happens
            // once.
            controller = GameObject.Find("ControllerObject").GetComponent<CController>();

            // only show this on the test environment, and never on the Windows player
            if ( BuildEnvironment.GetTargetEnvironment() != TargetEnvironment.Test ||
                 Application.platform == RuntimePlatform.WindowsPlayer )
            {
                guiText.gameObject.SetActive(false);
            }
        }
        // Interval ended - update GUI text and start new interval
        if ( timeleft <= 0.0 )
        {
            // Mean of per-frame rates, not frames over elapsed time: frames of 0.01 s and 0.03 s
            // give (100+33.3)/2, about 66.7.
            double fps = accum / frames;
            string format = System.String.Format("{0:F2} FPS",fps);
            guiText.text = format;

            if ( fps < 10 )
            {
                guiText.material.color = Color.red;
            }
            else if ( fps < 30 )
            {
                guiText.material.color = Color.yellow;
            }
            else
            {
                guiText.material.color = Color.green;
            }

            // Any overshoot below zero is dropped when the interval restarts.
            timeleft = updateInterval;
            accum = 0.0;
            frames = 0;
        }
    }
}
