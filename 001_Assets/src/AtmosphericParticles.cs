/*
 * Keeps a particle system on its tracker, the player or camera that AtmosphericManager.Setup
 * assigned, and can tilt it with the manager's wind. Start disables the component when no tracker
 * is set and otherwise prewarms the system by simulating one full duration. Each LateUpdate moves
 * it to the tracker, and with wind on the wind tilt replaces any copied rotation.
 */
using UnityEngine;

public class AtmosphericParticles : MonoBehaviour
{
    public enum TrackType
    {
        player, camera
    }

    public TrackType trackType;
    internal Transform tracker;

    public bool rotate;
    public bool useWind;
    public float windIntensityFactor = 20f;

    private Vector3 rotation;

    private void Start()
    {
        if (tracker == null)
        {
            this.enabled = false;
        }
        else
        {
            if (particleSystem != null)
            {
                particleSystem.Simulate(particleSystem.duration);
            }
        }

        if (useWind && AtmosphericManager.useWind)
        {
            rotation = new Vector3();
            // Wind along z becomes a tilt about x (negated) and wind along x a tilt about z.
            rotation.x = AtmosphericManager.windDirection.z * -1f;
            rotation.z = AtmosphericManager.windDirection.x;       
        }
    }

    private void LateUpdate()
    {
        if (useWind && AtmosphericManager.useWind)
        {
            rotation = new Vector3();
            rotation.x = AtmosphericManager.windDirection.z * -1f;
            rotation.z = AtmosphericManager.windDirection.x;
        }

        if (tracker != null)
        {
            transform.position = tracker.position;
            if (rotate)
            {
                transform.rotation = tracker.rotation;
            }

            if (useWind)
            {
                // Tilt in degrees is the axes times wind intensity times windIntensityFactor;
                // direction (1, 0, 0), intensity 1.5 and factor 20 give 30 degrees about z.
                transform.rotation = Quaternion.Euler(rotation * AtmosphericManager.windIntensity * windIntensityFactor);
            }
        }
    }
}
