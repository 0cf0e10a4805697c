/*
 * Wraps a UI Slider as a health bar and mirrors its own local scale to match the sign of the
 * owner's x scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class HPBar : MonoBehaviour
{

    public Transform hpbar;
    public Slider slider;
    public Vector3 initLocal;
    
    public void SetHealth(float health)
    {
        slider.value = health;
    }

    public void SetMaxHealth(float health)
    {
        slider.maxValue = health;
        slider.value = health;
    }

    public void SetPosition(Vector3 pos)
    {
        hpbar.position = pos;
    }

    public void SetLocalScale(Vector3 vec)
    {
        // A positive x restores initLocal; zero or negative x uses initLocal with x negated.
        if (vec.x > 0)
        {
            transform.localScale = initLocal;
        }
        else
        {
            transform.localScale = new Vector3(-initLocal.x, initLocal.y, initLocal.z);
        }
    }
}
