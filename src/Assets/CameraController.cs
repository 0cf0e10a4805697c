/*
 * Makes the attached camera follow the player with a fixed offset and snaps each axis to the pixel
 * grid of an orthographic camera. It finds the player by the "Player" tag once in Start, then
 * moves in LateUpdate, after objects have run their Update. Calling shake() switches the state for
 * one frame: on that frame the camera skips following, fires the animator's "Shake" trigger and
 * returns to Follow.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private enum State
    {
        Follow,
        Shake,
    }

    private State state;
    
    public Camera cam;
    public Animator camAnim;

    private Transform playerTransform;
    public float offsetX;
    public float offsetY;

    private void Start()
    {
        state = State.Follow;
        playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
    }

    private void LateUpdate()
    {
        if (state == State.Follow)
        {
            Vector3 goal = transform.position;
            goal.x = playerTransform.position.x + offsetX;
            goal.y = playerTransform.position.y + offsetY;

            // The z coordinate keeps the camera's own depth; only x and y track the player.
            Vector3 smoothedCamPos = new Vector3(RoundToNearestPixel(goal.x, cam), RoundToNearestPixel(goal.y, cam), goal.z);

            transform.position = smoothedCamPos;
        }
        else 
        {
            camAnim.SetTrigger("Shake");
            state = State.Follow;
        }
    }

    public static float RoundToNearestPixel(float unityUnits, Camera viewingCamera)
    {
        // Screen.height / (orthographicSize * 2) is pixels per world unit, e.g. 1080 / (5 * 2) =
        // 108, so 1.23 units becomes 132.84 px, rounds to 133 and converts back to about 1.2315
        // units. It needs an orthographic size other than zero.
        float worldPixel = Screen.height / (viewingCamera.orthographicSize * 2) * unityUnits;
        worldPixel = Mathf.Round(worldPixel);
        float pix = worldPixel / (Screen.height / (viewingCamera.orthographicSize * 2));

        return pix;
    }

    public void shake()
    {
        state = State.Shake;
    }
}
