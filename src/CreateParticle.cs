/*
 * Runs once in Start and, unless the select screen is open, hands a particle effect and a trail
 * tint to the player.
 */
using UnityEngine;

public class CreateParticle : MonoBehaviour
{
    public GameObject particle;
    public Color trailColor;
    public float particleDist;
    public float particleWait;
    public bool rotate;
    public bool parenting;

    void Start()
    {
        if (OpenSelectScreen.isOpen == false)
        {
            if (particle != null)
            {
                // The copy starts inactive, and PlayerScript receives it with the distance, wait
                // and rotate settings. With parenting set, it goes under a fixed child path of the
                // player's parent, and PlayerScript is told so.
                GameObject particleCopy = Instantiate(particle);
                particleCopy.SetActive(false);

                if (parenting == true)
                {
                    particleCopy.transform.parent = GameObject.FindGameObjectWithTag("Player").transform.parent.GetChild(0).GetChild(0);
                    GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerScript>().particleParent = parenting;
                }
                GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerScript>().particle = particleCopy;
                GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerScript>().particledist = particleDist;
                GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerScript>().particleWait = particleWait;
                GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerScript>().particleRotate = rotate;
            }
            // White leaves the trail as it is. Any other colour tints every SpriteRenderer child
            // of the trail object, which is found by a fixed child path from the player's parent.
            if (trailColor != Color.white)
            {
                var trail = GameObject.FindGameObjectWithTag("Player").transform.parent.GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject;
                for (int i = 0; i < trail.transform.childCount; i++)
                {
                    trail.transform.GetChild(i).GetComponent<SpriteRenderer>().color = trailColor;
                }
            }
        }
    }
}
