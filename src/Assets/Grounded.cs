using UnityEngine;

public class Grounded : MonoBehaviour
{
    private GameObject Player;
    // Start is called before the first frame update
    void Start()
    {
        Player = gameObject;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Writes isGrounded on the PlayerController of this same object, so one must be attached.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.tag == "Ground")
        {
            Player.GetComponent<PlayerController>().isGrounded = true;
        }
    }

    /// <summary>
    /// Leaving any Ground collider clears the flag, even while another is still touched.
    /// </summary>
    void OnCollisionExit2D(Collision2D collision) //exit collision with floor;
    {
        if (collision.collider.tag == "Ground")
        {
            Player.GetComponent<PlayerController>().isGrounded = false;
        }
    }
}
