using UnityEngine;
using System;

using UInput = UnityEngine.Input;

public class FlyCamera : MonoBehaviour
{
    /*
    wasd : basic movement
    shift : Makes camera accelerate
    space : Moves camera on X and Z axis only.  So camera doesn't gain any height*/
    float mainSpeed = 5.0f; //regular speed

    float shiftAdd = 10.0f; //multiplied by how long shift is held.  Basically running
    float maxShift = 50.0f; //Maximum speed when holdin gshift
    float camSens = 10.0f; //How sensitive it with mouse

    private Vector3 lastMouse = new Vector3(0, 0, 0);
    private float totalRun = 1.0f;
    void Update()
    {
        // The mouse position is captured on the right-button press frame, so the first drag frame
        // does not rotate by the jump from the last stored position.
        if (UInput.GetMouseButtonDown(1))
        {
            lastMouse = UInput.mousePosition;
        }

        if (UInput.GetMouseButton(1))
        {
            Vector3 delth = lastMouse - UInput.mousePosition;
            delth *= camSens * Time.deltaTime;
            // Vertical mouse movement pitches the camera around X, and horizontal movement yaws it
            // around Y with the sign flipped.
            delth = new Vector3(delth.y, -delth.x, 0);
            transform.eulerAngles += delth;
            lastMouse = UInput.mousePosition;
        }
        Vector3 p = GetBaseInput();
        if (UInput.GetKey(KeyCode.LeftShift))
        {
            // While shift is held, speed grows with how long it has been held. For example, after
            // 2 seconds one axis is 1 × 3 × 10 = 30, and each axis is capped at ±50.
            totalRun += Time.deltaTime;
            p = p * totalRun * shiftAdd;
            p.x = Mathf.Clamp(p.x, -maxShift, maxShift);
            p.y = Mathf.Clamp(p.y, -maxShift, maxShift);
            p.z = Mathf.Clamp(p.z, -maxShift, maxShift);
        }
        else
        {
            // Releasing shift halves the run factor each frame, down to a floor of 1.
            totalRun = Mathf.Clamp(totalRun * 0.5f, 1f, 1000f);
            p *= mainSpeed;
        }

        p *= Time.deltaTime;
        Vector3 newPosition = transform.position;
        // With space held, the camera moves along its local axes, but the height it started the
        // frame with is restored afterwards.
        if (UInput.GetKey(KeyCode.Space))
        { //If player wants to move on X and Z axis only
            transform.Translate(p);
            newPosition.x = transform.position.x;
            newPosition.z = transform.position.z;
            transform.position = newPosition;
        }
        else
        {
            transform.Translate(p);
        }
    }

    private Vector3 GetBaseInput()
    { //returns the basic values, if it's 0 than it's not active.
        Vector3 p_Velocity = new Vector3();
        if (UInput.GetKey(KeyCode.W))
        {
            p_Velocity += new Vector3(0, 0, 1);
        }
        if (UInput.GetKey(KeyCode.S))
        {
            p_Velocity += new Vector3(0, 0, -1);
        }
        if (UInput.GetKey(KeyCode.A))
        {
            p_Velocity += new Vector3(-1, 0, 0);
        }
        if (UInput.GetKey(KeyCode.D))
        {
            p_Velocity += new Vector3(1, 0, 0);
        }
        return p_Velocity;
    }

    /// <summary>
    /// The output is seven comma-separated values: position x, y, z and then the rotation
    /// quaternion x, y, z, w. SetPositionFromString reads back this same layout.
    /// </summary>
    public string PositionToString()
    {
        return (transform.position.x + "," + transform.position.y + "," + transform.position.z + "," +
                transform.rotation.x + "," + transform.rotation.y + "," + transform.rotation.z + "," + transform.rotation.w);
    }
    public void SetPositionFromString(string input)
    {
        string[] data = input.Split(',');
        // Any count other than 7 resets the camera to the origin with no rotation. float.Parse
        // throws on a malformed field, and it follows the current culture, which also has to fit
        // the commas used as separators.
        if (data.Length == 7)
        {
            transform.position = new Vector3(float.Parse(data[0]), float.Parse(data[1]), float.Parse(data[2]));
            transform.rotation = new Quaternion(float.Parse(data[3]), float.Parse(data[4]), float.Parse(data[5]), float.Parse(data[6]));
        }
        else {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
        }
    }
}
